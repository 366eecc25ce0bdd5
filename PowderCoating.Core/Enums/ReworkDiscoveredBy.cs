namespace PowderCoating.Core.Enums;

/// <summary>
/// Stored as ints; Internal is 0 and is the default.
/// </summary>
public enum ReworkDiscoveredBy
{
    Internal = 0,   // Caught in QC before shipping
    Customer = 1    // Customer found it
}
