namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A surface-preparation service of the company's catalog (e.g. sandblasting), used on quote,
    /// job and template lines.
    /// </summary>
    public class PrepService : BaseEntity
    {
        public string ServiceName { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
