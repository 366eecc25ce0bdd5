/*
 * Holds an accounts-payable bill: the vendor, the AP account it posts to, its dates, its status,
 * stored totals and its line items.
 */
using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// An accounts-payable bill from a vendor, posted to an AP account, with its line items.
    /// </summary>
    public class Bill : BaseEntity
    {
        public string BillNumber { get; set; } = string.Empty;
        public string? VendorInvoiceNumber { get; set; }
        public int VendorId { get; set; }
        public int APAccountId { get; set; }
        public DateTime BillDate { get; set; }
        public DateTime? DueDate { get; set; }
        public BillStatus Status { get; set; }
        public string? Terms { get; set; }
        public string? Memo { get; set; }
        /// <summary>
        /// SubTotal, Total and AmountPaid are plain stored values; nothing in this class
        /// recalculates them from LineItems.
        /// </summary>
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal AmountPaid { get; set; }
        public string? ReceiptFilePath { get; set; }

        // Navigation properties
        public virtual Vendor? Vendor { get; set; }
        public virtual Account? APAccount { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new bill never has a null line collection.
        /// </summary>
        public virtual ICollection<BillLineItem> LineItems { get; set; } = new List<BillLineItem>();
    }
}
