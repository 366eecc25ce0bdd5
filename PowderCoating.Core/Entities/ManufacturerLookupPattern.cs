namespace PowderCoating.Core.Entities;

/// <summary>
/// A known manufacturer's site, described by a URL template that contains a
/// {slug} or {code} placeholder, so adding a new maker is a single row insert.
/// </summary>
public class ManufacturerLookupPattern : BaseEntity
{
    /// <summary>
    /// Display + dedup key.
    /// </summary>
    public string ManufacturerName { get; set; } = string.Empty;

    /// <summary>
    /// URL with {slug} and/or {code} placeholders.
    /// </summary>
    public string ProductUrlTemplate { get; set; }

    /// <summary>
    /// Drives the title-slug casing (e.g. lowercase-hyphen or uppercase-underscore).
    /// </summary>
    public string SlugTransform { get; set; } = "LowerHyphen";

    /// <summary>
    /// Optional substring the result row's absolutized URL must contain to be
    /// accepted as a manufacturer page. Defence against search fallbacks that
    /// absolutize a generic <c>/search?q=...</c> into a product-looking URL.
    /// </summary>
    public string? Domain { get; set; }

    /// <summary>
    /// Operator-visible reminder for what to double-check about the page being
    /// parsed (anchor pattern, suffix conventions, etc.).
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Inactive patterns stay stored but are meant to be skipped when building lookups.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
