namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Records that one user dismissed one announcement (unique per announcement and user).
    /// </summary>
    public class AnnouncementDismissal
    {
        public int Id { get; set; }
        public int AnnouncementId { get; set; }
        public string UserId { get; set; } = string.Empty;

        // Navigation properties
        public virtual Announcement Announcement { get; set; } = null!;
    }
}
