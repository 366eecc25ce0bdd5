namespace PowderCoating.Core.Entities;

/// <summary>
/// Shop equipment with purchase, warranty, maintenance schedule and, for ovens, capacity data.
/// </summary>
public class Equipment : BaseEntity
{
    public string EquipmentName { get; set; } = string.Empty;
    public string EquipmentType { get; set; } = string.Empty;
    public string? EquipmentNumber { get; set; }
    public string? Manufacturer { get; set; }
    public string? Model { get; set; }
    public string? SerialNumber { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal PurchasePrice { get; set; } = 0;
    public DateTime? WarrantyExpiration { get; set; }
    public Enums.EquipmentStatus Status { get; set; }
    public string? Location { get; set; }
    /// <summary>
    /// Interval in days between routine maintenance. Zero is the default when no interval is
    /// configured.
    /// </summary>
    public int RecommendedMaintenanceIntervalDays { get; set; }
    public DateTime? LastMaintenanceDate { get; set; }
    /// <summary>
    /// Stored separately from LastMaintenanceDate plus the interval. Changing either one does not
    /// recompute this value.
    /// </summary>
    public DateTime? NextScheduledMaintenance { get; set; }
    public string? Notes { get; set; }
    public bool IsActive { get; set; } = true;

    // Oven physical characteristics (nullable — only set for oven-type equipment)
    public decimal? MaxLoadSqFt { get; set; }       // total usable load floor area in sq ft
    public int? OvenCycleMinutes { get; set; }       // cure + preheat + cool-down per batch

    // Equipment manual / owner's guide
    public string? ManualFilePath { get; set; }      // relative path under wwwroot/uploads/manuals/
    public string? ManualFileName { get; set; }      // original filename for display / download
    public long? ManualFileSize { get; set; }        // file size in bytes
    public string? ManualContentType { get; set; }   // MIME type (application/pdf, etc.)
    public DateTime? ManualUploadedDate { get; set; }

    public virtual ICollection<MaintenanceRecord> MaintenanceRecords { get; set; } = new List<MaintenanceRecord>();
    /// <summary>
    /// Ovens link to their batches. Other equipment types leave this collection empty.
    /// </summary>
    public virtual ICollection<OvenBatch> OvenBatches { get; set; } = new List<OvenBatch>();
}
