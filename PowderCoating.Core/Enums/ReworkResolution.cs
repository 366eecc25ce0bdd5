namespace PowderCoating.Core.Enums;

/// <summary>
/// Only RecoatedBilled says it creates a child job; the other outcomes do not set up a billable
/// rework job.
/// </summary>
public enum ReworkResolution
{
    RecoatedNoCharge = 0,   // Shop ate the cost, issued a free rework job
    RecoatedBilled = 1,     // Billable rework, create child job
    CustomerCredited = 2,   // Customer paid, credit issued
    WrittenOff = 3,         // Not worth pursuing
    NoActionRequired = 4    // False alarm / customer misunderstanding
}
