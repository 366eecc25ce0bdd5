/*
 * Equipment condition, from operational through maintenance states to retired.
 */
namespace PowderCoating.Core.Enums;

public enum EquipmentStatus
{
    Operational = 0,
    NeedsMaintenance = 1,
    UnderMaintenance = 2,
    OutOfService = 3,
    Retired = 4
}
