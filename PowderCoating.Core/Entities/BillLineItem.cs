namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// One line of a vendor bill; AccountId is the expense or COGS account it posts to, if any.
    /// </summary>
    public class BillLineItem : BaseEntity
    {
        public int BillId { get; set; }
        public int? AccountId { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public int DisplayOrder { get; set; }

        // Navigation properties
        public virtual Bill Bill { get; set; } = null!;
        public virtual Account? Account { get; set; }
    }
}
