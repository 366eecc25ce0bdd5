/*
 * Records one stock movement of an inventory item: its kind, quantity, unit and total cost, a
 * running balance and optional reference text, dated by default to the UTC time the object is
 * created.
 */
using System;
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    public class InventoryTransaction : BaseEntity
    {
        public int InventoryItemId { get; set; }
        public InventoryTransactionType TransactionType { get; set; }
        public DateTime TransactionDate { get; set; } = DateTime.UtcNow;

        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public decimal TotalCost { get; set; }
        public string? Reference { get; set; }
        public string? Notes { get; set; }
        public decimal BalanceAfter { get; set; }
        /// <summary>
        /// Nullable, so a movement not tied to a purchase order leaves both this key and
        /// PurchaseOrder null.
        /// </summary>
        public int? PurchaseOrderId { get; set; }

        // Navigation properties
        public virtual PurchaseOrder? PurchaseOrder { get; set; }
        public virtual InventoryItem InventoryItem { get; set; } = null!;
    }
}
