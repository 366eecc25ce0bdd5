using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Admin-editable lookup for quote statuses. Parallel to <see cref="JobStatusLookup"/>:
/// the seeded rows mirror the quote status enum (same `StatusCode` convention). Each
/// flag below (`IsApprovedStatus`, `IsDraftStatus`, …) is the data-driven replacement
/// for hardcoded switches — new statuses added through the lookup editor can opt in to
/// the same behaviour without a code change.
///
/// Rows where `CompanyId == null` are shared defaults visible to every shop.
/// `IsSystemDefined=true` rows can't be deleted from the UI; their `StatusCode`
/// still has to match a real enum value.
/// </summary>
public class QuoteStatusLookup : BaseEntity
{
    /// <summary>
    /// Stable code matched against the quote status enum name for system-defined rows.
    /// Custom statuses use any unique code not in the enum.
    /// </summary>
    public string StatusCode { get; set; } = string.Empty;

    /// <summary>
    /// Label only; behaviour comes from StatusCode and the Is*Status flags.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Sort key for status pickers and queues.
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Defaults to "secondary" for a neutral badge.
    /// </summary>
    public string ColorClass { get; set; } = "secondary";

    /// <summary>
    /// Optional icon shown on the badge.
    /// </summary>
    public string? IconClass { get; set; }

    /// <summary>
    /// True for the "Approved" status. On a shop with custom statuses, exactly one row
    /// should carry this flag.
    /// </summary>
    public bool IsApprovedStatus { get; set; }

    /// <summary>
    /// True for the "Converted" status.
    /// </summary>
    public bool IsConvertedStatus { get; set; }

    /// <summary>
    /// True for the "Draft" status.
    /// </summary>
    public bool IsDraftStatus { get; set; }

    /// <summary>
    /// True for the "Rejected" status. Terminal — the customer rejected the quote.
    /// </summary>
    public bool IsRejectedStatus { get; set; }

    /// <summary>
    /// Admin-facing explanation only.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Inactive rows stay in place so existing quotes keep their status reference.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// True for the rows seeded from the enum (Draft, Sent, Approved, Rejected, Converted).
    /// Those rows can't be deleted from the UI.
    /// </summary>
    public bool IsSystemDefined { get; set; } = true;

    /// <summary>
    /// Quotes currently in this status.
    /// </summary>
    public virtual ICollection<Quote> Quotes { get; set; } = new List<Quote>();
}
