/*
 * A tip text with an active flag; it declares its own Id instead of deriving from BaseEntity.
 */
namespace PowderCoating.Core.Entities;

public class DashboardTip
{
    public int Id { get; set; }
    public string TipText { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
