using System.ComponentModel.DataAnnotations;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A platform-wide key/value setting (keys in <see cref="PlatformSettingKeys"/>). Values are
    /// stored as text. Not a BaseEntity: it belongs to no company.
    /// </summary>
    public class PlatformSetting
    {
        public int Id { get; set; }
        [MaxLength(200)]
        public string Key { get; set; } = string.Empty;
        public string? Value { get; set; }
        public string? Label { get; set; }
        public string? Description { get; set; }
        public string? GroupName { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string? UpdatedBy { get; set; }
    }
}
