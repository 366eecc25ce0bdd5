using System;

namespace PowderCoating.Core.Entities;

// Records a platform-staff acceptance of the current ToS, scoped per Terms revision.
public class TermsAcceptance
{
    /// <summary>
    /// Not a BaseEntity, so it has no soft delete and each acceptance row stays as a plain record.
    /// </summary>
    public int Id { get; set; }

    public string UserId { get; set; } = string.Empty;
    public int CompanyId { get; set; }

    /// <summary>
    /// A user must accept again for each new TosVersion.
    /// </summary>
    public string TosVersion { get; set; } = string.Empty;
    public DateTime AcceptedAt { get; set; } = DateTime.UtcNow;

    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
}
