namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A platform-wide release note; several notes may share a version. Body is Markdown text.
    /// </summary>
    public class ReleaseNote
    {
        public int Id { get; set; }
        public string Version { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// "Feature" or "Fix".
        /// </summary>
        public string Tag { get; set; } = string.Empty;
        public bool IsPublished { get; set; }
        public DateTime ReleasedAt { get; set; }
        public string Body { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
