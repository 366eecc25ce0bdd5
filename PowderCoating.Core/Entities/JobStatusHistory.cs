/*
 * Logs one job status change as a from/to pair of JobStatusLookup keys with optional notes,
 * stamped by default with the UTC time the object is created.
 */
using System;

namespace PowderCoating.Core.Entities
{
    public class JobStatusHistory : BaseEntity
    {
        public int JobId { get; set; }
        public int FromStatusId { get; set; }
        public int ToStatusId { get; set; }
        public DateTime ChangedDate { get; set; } = DateTime.UtcNow;
        public string? Notes { get; set; }

        // Navigation properties
        public virtual Job Job { get; set; } = null!;
        public virtual JobStatusLookup FromStatus { get; set; } = null!;
        public virtual JobStatusLookup ToStatus { get; set; } = null!;
    }
}
