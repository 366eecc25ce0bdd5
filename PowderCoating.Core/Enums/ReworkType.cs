namespace PowderCoating.Core.Enums;

/// <summary>
/// Only CustomerDamage says the work is billable; the other two are marked as the shop's fault.
/// </summary>
public enum ReworkType
{
    InternalDefect = 0,   // Caught before shipping, shop's fault
    CustomerWarranty = 1, // Customer discovered defect, shop's fault
    CustomerDamage = 2    // Customer damaged it, billable
}
