namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A file attached to a bug report. Not tenant-filtered; only soft delete applies.
    /// </summary>
    public class BugReportAttachment : BaseEntity
    {
    }
}
