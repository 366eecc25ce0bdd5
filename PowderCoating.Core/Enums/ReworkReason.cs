/*
 * Defect causes used by ReworkRecord.Reason, with Other for anything unlisted.
 */
namespace PowderCoating.Core.Enums;

public enum ReworkReason
{
    AdhesionFailure = 0,
    Contamination = 1,
    ColorMismatch = 2,
    RunsSags = 3,
    SurfacePrepFailure = 4,
    OvenIssue = 5,
    InsufficientCoverage = 6,
    HandlingDamage = 7,
    Other = 8
}
