/*
 * Job roles a shop worker can hold, also keying hourly rates.
 */
namespace PowderCoating.Core.Enums;

public enum ShopWorkerRole
{
    GeneralLabor = 0,
    Sandblaster = 1,
    Coater = 2,
    Masker = 3,
    QualityControl = 4,
    OvenOperator = 5,
    Supervisor = 6,
    Maintenance = 7
}
