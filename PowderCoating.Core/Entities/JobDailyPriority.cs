namespace PowderCoating.Core.Entities;

/// <summary>
/// Per-day priority ordering for a job on the shop schedule.
/// A job can have different priority ranks on different days,
/// letting the shop floor team drag jobs up or down each morning
/// without changing the long-term job priority assignment.
/// </summary>
public class JobDailyPriority : BaseEntity
{
    /// <summary>
    /// Rank for one job on one day. The same job may have rows for several dates.
    /// </summary>
    public int JobId { get; set; }
    public DateTime ScheduledDate { get; set; }
    /// <summary>
    /// Lower numbers sort first within the day's list.
    /// </summary>
    public int DisplayOrder { get; set; }

    public virtual Job Job { get; set; } = null!;
}
