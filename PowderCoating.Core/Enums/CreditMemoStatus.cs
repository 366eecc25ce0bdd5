/*
 * Credit memo states by how much is applied, or voided.
 */
namespace PowderCoating.Core.Enums;

public enum CreditMemoStatus
{
    Active = 0,
    PartiallyApplied = 1,
    FullyApplied = 2,
    Voided = 3
}
