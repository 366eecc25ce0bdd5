namespace PowderCoating.Core.Enums;

/// <summary>
/// Stored as ints; Open is 0 and is the default for a new record.
/// </summary>
public enum ReworkStatus
{
    Open = 0,
    InProgress = 1,
    Resolved = 2,
    WrittenOff = 3,
    Disputed = 4    // Customer and shop disagree on responsibility
}
