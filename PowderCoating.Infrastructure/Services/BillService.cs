using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Records vendor bills, with their line items and an optional payment, for one company.
/// </summary>
public class BillService
{
    private readonly ApplicationDbContext _context;

    /// <summary>
    /// The company settings and the balance service are accepted for the callers' sake;
    /// <see cref="CreateBillAsync"/> uses neither.
    /// </summary>
    public BillService(ApplicationDbContext context, CompanyPreferences? companySettings, IAccountBalanceService accountBalanceService)
    {
        _context = context;
    }

    /// <summary>
    /// Saves the bill and its line items under <paramref name="companyId"/>. When a payment is
    /// given it is recorded against the bill, for the bill's vendor and the same company, in the
    /// same save. Returns the saved bill.
    /// </summary>
    public async Task<Bill> CreateBillAsync(Bill bill, BillPayment? payment, int companyId)
    {
        bill.CompanyId = companyId;
        foreach (var line in bill.LineItems)
        {
            line.CompanyId = companyId;
        }
        await _context.Set<Bill>().AddAsync(bill);

        if (payment != null)
        {
            payment.Bill = bill;
            payment.VendorId = bill.VendorId;
            payment.CompanyId = companyId;
            await _context.Set<BillPayment>().AddAsync(payment);
        }

        await _context.SaveChangesAsync();
        return bill;
    }
}
