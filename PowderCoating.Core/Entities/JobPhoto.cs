using System;
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Metadata for one uploaded job image; the file itself lives at FilePath.
    /// </summary>
    public class JobPhoto : BaseEntity
    {
        public int JobId { get; set; }
        public virtual Job Job { get; set; } = null!;

        public string FilePath { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        /// <summary>
        /// Size in bytes, held as long so files over 2 GB do not overflow.
        /// </summary>
        public long FileSize { get; set; }

        public JobPhotoType PhotoType { get; set; } = JobPhotoType.Progress;
        public string? Caption { get; set; }
        /// <summary>
        /// Sets the order photos are shown in; ties between equal values have no set order.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Holds an Identity user ID string; UploadedBy may still be null if that user is not
        /// loaded.
        /// </summary>
        public string UploadedById { get; set; } = string.Empty;
        public virtual ApplicationUser? UploadedBy { get; set; }

        public DateTime UploadedDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Comma-separated tags like "finish-detail, edge-coverage". Used by AI
        /// analysis to pull the right photos for each question type.
        /// </summary>
        public string? Tags { get; set; }

        /// <summary>
        /// True if this photo was taken by the AI capture flow (Settings → AI Assisted Quote
        /// → Take Photos). Distinguishes "shop photograph" intent from general job photos.
        /// </summary>
        public bool IsAiAnalysisPhoto { get; set; }
    }
}
