namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A bug report submitted by a company's user.
    /// </summary>
    public class BugReport : BaseEntity
    {
    }
}
