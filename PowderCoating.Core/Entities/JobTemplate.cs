using System.ComponentModel.DataAnnotations;

namespace PowderCoating.Core.Entities;

/// <summary>
/// A reusable set of line items that staff can stamp onto a fresh quote with one click.
/// Captures the work treatment (items, coats, prep) but no identity (no quote number,
/// dates, status, or assignee).
/// </summary>
public class JobTemplate : BaseEntity
{
    /// <summary>
    /// Shown in the template picker; uniqueness is not enforced by this type.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>Optional customer scope. Null = available to any customer.</summary>
    public int? CustomerId { get; set; }
    /// <summary>
    /// When set, the template is offered only for that customer; see CustomerId.
    /// </summary>
    public virtual Customer? Customer { get; set; }

    /// <summary>Customer-facing notes that will be copied onto new quotes.</summary>
    public string? SpecialInstructions { get; set; }

    /// <summary>
    /// Inactive templates stay stored with their items and usage count but are meant to drop out of
    /// pickers.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>How many times this template has been applied. Drives "Most Used" ordering.</summary>
    public int UsageCount { get; set; }

    /// <summary>
    /// Lines copied onto a new quote; each carries its own coats and prep services.
    /// </summary>
    public virtual ICollection<JobTemplateItem> Items { get; set; } = new List<JobTemplateItem>();
}
