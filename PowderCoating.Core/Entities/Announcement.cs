namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A platform-wide announcement that users can dismiss.
    /// </summary>
    public class Announcement
    {
        public int Id { get; set; }

        // Navigation properties
        public virtual ICollection<AnnouncementDismissal> Dismissals { get; set; } = new List<AnnouncementDismissal>();
    }
}
