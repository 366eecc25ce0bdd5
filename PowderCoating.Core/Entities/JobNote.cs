/*
 * Note attached to a job through JobId; new notes default to internal and not important.
 */
namespace PowderCoating.Core.Entities
{
    public class JobNote : BaseEntity
    {
        public int JobId { get; set; }
        public string Note { get; set; } = string.Empty;
        public bool IsInternal { get; set; } = true;
        public bool IsImportant { get; set; }

        // Navigation properties
        public virtual Job Job { get; set; } = null!;
    }
}
