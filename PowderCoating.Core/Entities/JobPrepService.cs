using System.ComponentModel.DataAnnotations.Schema;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Prep service attached to the whole job rather than a single item.
/// </summary>
public class JobPrepService : BaseEntity
{
    public int JobId { get; set; }            // The high-level parent job
    public int PrepServiceId { get; set; }    // PrepService catalog entry
    
    // Navigation properties
    [ForeignKey("JobId")]
    public virtual Job? Job { get; set; }
    
    /// <summary>
    /// Explicit keys bind the nullable navigations to the non-null ids.
    /// </summary>
    [ForeignKey("PrepServiceId")]
    public virtual PrepService? PrepService { get; set; }
}
