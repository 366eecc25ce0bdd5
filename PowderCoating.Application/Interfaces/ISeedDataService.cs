using PowderCoating.Core.Entities;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Seeds and removes system and company demo data.
/// </summary>
public interface ISeedDataService
{
    Task<List<Company>> GetCompaniesAsync();
    Task<SeedDataResult> SeedSystemDataAsync();
    Task<SeedDataResult> SeedCompanyLookupsAsync(int companyId);
    Task<SeedDataResult> SeedCompanyDataAsync(int companyId);
    Task<SeedDataResult> RemoveSeedDataAsync(int companyId, RemoveSeedDataOptions options);
    Task<int> SeedManufacturerPatternsAsync();
    Task<int> SeedReleaseNotesAsync();
    Task<int> SeedTestDataAsync(Company company);
    Task<int> SeedExpenseDataAsync(Company company);
    Task<int> SeedDemoInvoicesAsync(Company company);
}

/// <summary>
/// Outcome of a seed or remove run.
/// </summary>
public class SeedDataResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public int ItemsSeeded { get; set; }
    public int ItemsSkipped { get; set; }
    public List<string> Details { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
}

/// <summary>
/// Which kinds of seeded company data to remove.
/// </summary>
public class RemoveSeedDataOptions
{
    public bool Customers { get; set; }
    public bool InventoryItems { get; set; }
    public bool Equipment { get; set; }
    public bool Catalog { get; set; }
    public bool PricingTiers { get; set; }
    public bool OperatingCosts { get; set; }
}
