/*
 * Declares the CSV contract for one company's data. Each Generate method returns a template file
 * as raw bytes. Each matching Import method reads a stream in that layout into the company given
 * by companyId and reports the outcome as a CsvImportResultDto. Templates and imports pair up kind
 * by kind, from customers through the chart of accounts.
 */
using PowderCoating.Application.DTOs.Import;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// CSV templates and CSV imports for a company's data.
/// </summary>
public interface ICsvImportService
{
    byte[] GenerateCustomerTemplate();
    byte[] GenerateCatalogItemTemplate();
    byte[] GenerateInventoryItemTemplate();
    byte[] GenerateQuoteTemplate();
    byte[] GenerateJobTemplate();
    byte[] GenerateAppointmentTemplate();
    byte[] GenerateEquipmentTemplate();
    byte[] GenerateMaintenanceTemplate();
    byte[] GenerateVendorTemplate();
    byte[] GenerateShopWorkerTemplate();
    byte[] GeneratePrepServiceTemplate();
    byte[] GenerateExpenseTemplate();
    byte[] GenerateChartOfAccountsTemplate();

    /// <summary>
    /// The caller supplies and owns csvStream; the signature says nothing about where reading
    /// starts or whether the stream is disposed.
    /// </summary>
    Task<CsvImportResultDto> ImportCustomersAsync(Stream csvStream, int companyId);
    /// <summary>
    /// Catalog items can be tied to a revenue account and a COGS account; both ids are optional and
    /// default to null.
    /// </summary>
    Task<CsvImportResultDto> ImportCatalogItemsAsync(Stream csvStream, int companyId,
        int? revenueAccountId = null, int? cogsAccountId = null);
    /// <summary>
    /// Inventory items take an inventory account in place of a revenue account, again with both ids
    /// optional and null by default.
    /// </summary>
    Task<CsvImportResultDto> ImportInventoryItemsAsync(Stream csvStream, int companyId,
        int? inventoryAccountId = null, int? cogsAccountId = null);
    Task<CsvImportResultDto> ImportQuotesAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportJobsAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportAppointmentsAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportEquipmentAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportMaintenanceAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportVendorsAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportShopWorkersAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportPrepServicesAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportExpensesAsync(Stream csvStream, int companyId);
    Task<CsvImportResultDto> ImportChartOfAccountsAsync(Stream csvStream, int companyId);
}
