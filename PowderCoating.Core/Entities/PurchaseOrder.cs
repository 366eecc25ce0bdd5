using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a purchase order to a vendor.
/// </summary>
public class PurchaseOrder : BaseEntity
{
    /// <summary>
    /// Auto-generated PO number (e.g., PO-2024-0001)
    /// </summary>
    public string PoNumber { get; set; } = string.Empty;

    /// <summary>
    /// FK to Vendor
    /// </summary>
    public int VendorId { get; set; }

    // Navigation properties
    public virtual Vendor Vendor { get; set; } = null!;

    /// <summary>
    /// Lifecycle state; ReceivedDate and BillId get filled once the order is received.
    /// </summary>
    public PurchaseOrderStatus Status { get; set; }

    /// <summary>
    /// When the order was placed
    /// </summary>
    public DateTime OrderDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Expected delivery date
    /// </summary>
    public DateTime? ExpectedDeliveryDate { get; set; }

    /// <summary>
    /// When goods were actually received
    /// </summary>
    public DateTime? ReceivedDate { get; set; }

    /// <summary>
    /// Shipping cost
    /// </summary>
    public decimal ShippingCost { get; set; }

    /// <summary>
    /// Subtotal (sum of line items)
    /// </summary>
    public decimal SubTotal { get; set; }

    /// <summary>
    /// Total including shipping
    /// </summary>
    public decimal TotalAmount { get; set; }

    /// <summary>
    /// Notes kept apart from InternalNotes.
    /// </summary>
    public string? Notes { get; set; }
    /// <summary>
    /// Staff-only notes, kept apart from Notes.
    /// </summary>
    public string? InternalNotes { get; set; }

    /// <summary>
    /// The vendor Bill generated from this PO when it is received. Null for POs that
    /// haven't been received yet.
    /// </summary>
    public int? BillId { get; set; }
    /// <summary>
    /// Navigation for BillId; null until the PO is received.
    /// </summary>
    public virtual Bill? Bill { get; set; }

    // Navigation properties
    public virtual ICollection<PurchaseOrderItem> Items { get; set; } = new List<PurchaseOrderItem>();
}
