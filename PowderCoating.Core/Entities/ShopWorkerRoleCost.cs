/*
 * Hourly labor rate for one shop worker role.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

public class ShopWorkerRoleCost : BaseEntity
{
    public ShopWorkerRole Role { get; set; }
    public decimal HourlyRate { get; set; }
}
