namespace PowderCoating.Application.DTOs.Import;

// CsvHelper maps CSV columns to these properties by name, in declaration order: the property
// names are the template headers and the order is the template's column order.

/// <summary>
/// Outcome of one CSV import: row counts and the messages for rows that failed or were adjusted.
/// </summary>
public class CsvImportResultDto
{
    public bool Success { get; set; }
    public int TotalRows { get; set; }
    public int SuccessCount { get; set; }
    public int ErrorCount { get; set; }
    public int WarningCount { get; set; }
    public int SkippedCount { get; set; }
    public List<string> Errors { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
}

/// <summary>
/// One row of the customer import; Email and CustomerType are required.
/// </summary>
public class CustomerImportDto
{
    public string? CompanyName { get; set; }
    public string? ContactFirstName { get; set; }
    public string? ContactLastName { get; set; }
    public string Email { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? MobilePhone { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string CustomerType { get; set; } = string.Empty;
    public string? PricingTierCode { get; set; }
    public decimal? CreditLimit { get; set; }
    public string? PaymentTerms { get; set; }
    public bool? TaxExempt { get; set; }
    public string? TaxId { get; set; }
    public bool? IsActive { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the catalog item import; ItemName and SKU are required.
/// </summary>
public class CatalogItemImportDto
{
    public string? CategoryPath { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public string SKU { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal? BasePrice { get; set; }
    public decimal? ApproximateArea { get; set; }
    public int? EstimatedMinutes { get; set; }
    public bool? RequiresSandblasting { get; set; }
    public bool? RequiresMasking { get; set; }
    public bool? IsActive { get; set; }
}

/// <summary>
/// One row of the inventory item import; SKU and ItemName are required.
/// </summary>
public class InventoryItemImportDto
{
    public string SKU { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? CategoryName { get; set; }
    public string? Manufacturer { get; set; }
    public string? ManufacturerPartNumber { get; set; }
    public string? ColorName { get; set; }
    public string? ColorCode { get; set; }
    public string? Finish { get; set; }
    public string? VendorName { get; set; }
    public string? VendorPartNumber { get; set; }
    public decimal? QuantityInStock { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal? UnitCost { get; set; }
    public decimal? LastPurchasePrice { get; set; }
    public decimal? ReorderPoint { get; set; }
    public decimal? ReorderQuantity { get; set; }
    public decimal? MinimumStock { get; set; }
    public decimal? MaximumStock { get; set; }
    public decimal? CoverageSqFtPerLb { get; set; }
    public decimal? TransferEfficiencyPct { get; set; }
    public string? Location { get; set; }
    public bool? IsActive { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the quote import; CustomerEmail is required and must match an existing customer.
/// </summary>
public class QuoteImportDto
{
    public string? QuoteNumber { get; set; }
    public string CustomerEmail { get; set; } = string.Empty;
    public string? VendorName { get; set; }
    public string? Status { get; set; }
    public DateTime QuoteDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public decimal? Subtotal { get; set; }
    public decimal? TaxAmount { get; set; }
    public decimal? Total { get; set; }
    public string? Notes { get; set; }
    public string? TermsAndConditions { get; set; }
}

/// <summary>
/// One row of the job import; CustomerEmail is required and must match an existing customer.
/// </summary>
public class JobImportDto
{
    public string? JobNumber { get; set; }
    public string CustomerEmail { get; set; } = string.Empty;
    public string? QuoteNumber { get; set; }
    public string? Status { get; set; }
    public string? Priority { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public DateTime? DueDate { get; set; }
    public decimal? FinalPrice { get; set; }
    public string? CustomerPO { get; set; }
    public string? SpecialInstructions { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the appointment import; CustomerEmail is required and must match an existing customer.
/// </summary>
public class AppointmentImportDto
{
    public string? AppointmentNumber { get; set; }
    public string CustomerEmail { get; set; } = string.Empty;
    public string? AppointmentType { get; set; }
    public DateTime ScheduledStart { get; set; }
    public DateTime ScheduledEnd { get; set; }
    public string? Status { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the equipment import; EquipmentName and EquipmentType are required.
/// </summary>
public class EquipmentImportDto
{
    public string EquipmentName { get; set; } = string.Empty;
    public string? EquipmentNumber { get; set; }
    public string EquipmentType { get; set; } = string.Empty;
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? SerialNumber { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? PurchasePrice { get; set; }
    public DateTime? WarrantyExpiration { get; set; }
    public string? Location { get; set; }
    public int? RecommendedMaintenanceIntervalDays { get; set; }
    public string? Status { get; set; }
    public bool? IsActive { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the maintenance import; EquipmentName, MaintenanceType and Description are required.
/// </summary>
public class MaintenanceImportDto
{
    public string EquipmentName { get; set; } = string.Empty;
    public string MaintenanceType { get; set; } = string.Empty;
    public DateTime ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string? Status { get; set; }
    public string? Priority { get; set; }
    public decimal? LaborCost { get; set; }
    public decimal? PartsCost { get; set; }
    public decimal? TotalCost { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? WorkPerformed { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the vendor import.
/// </summary>
public class VendorImportDto
{
    public string? CompanyName { get; set; }
    public string? ContactName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string? Website { get; set; }
    public string? AccountNumber { get; set; }
    public string? TaxId { get; set; }
    public string? PaymentTerms { get; set; }
    public decimal? CreditLimit { get; set; }
    public bool? IsPreferred { get; set; }
    public bool? IsActive { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the shop worker import; Name is required.
/// </summary>
public class ShopWorkerImportDto
{
    public string Name { get; set; } = string.Empty;
    public string? Role { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public bool? IsActive { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// One row of the prep service import; ServiceName is required.
/// </summary>
public class PrepServiceImportDto
{
    public string ServiceName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? DisplayOrder { get; set; }
    public bool? IsActive { get; set; }
}

/// <summary>
/// One row of the expense import; accounts, vendor and job are matched by number or name.
/// </summary>
public class ExpenseImportDto
{
    public string? ExpenseNumber { get; set; }
    public DateTime Date { get; set; }
    public string? VendorName { get; set; }
    public string? ExpenseAccountNumber { get; set; }
    public string? PaymentAccountNumber { get; set; }
    public string? JobNumber { get; set; }
    public string? PaymentMethod { get; set; }
    public decimal Amount { get; set; }
    public string? Memo { get; set; }
}

/// <summary>
/// One row of the chart of accounts import; OpeningBalanceDate is free text parsed as a date.
/// </summary>
public class ChartOfAccountsImportDto
{
    public string? AccountNumber { get; set; }
    public string? Name { get; set; }
    public string? AccountType { get; set; }
    public string? AccountSubType { get; set; }
    public string? Description { get; set; }
    public decimal? OpeningBalance { get; set; }
    public string? OpeningBalanceDate { get; set; }
    public bool? IsActive { get; set; }
}
