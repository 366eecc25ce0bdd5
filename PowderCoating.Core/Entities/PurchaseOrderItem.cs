namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// One line of a purchase order, optionally for an inventory item.
    /// </summary>
    public class PurchaseOrderItem : BaseEntity
    {
        public int PurchaseOrderId { get; set; }
        /// <summary>
        /// Null for lines that are not stock items; cleared when the inventory item is deleted.
        /// </summary>
        public int? InventoryItemId { get; set; }

        // Navigation properties
        public virtual PurchaseOrder PurchaseOrder { get; set; } = null!;
        public virtual InventoryItem? InventoryItem { get; set; }
    }
}
