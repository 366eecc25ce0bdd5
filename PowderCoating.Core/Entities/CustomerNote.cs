/*
 * Free-text note attached to a customer through CustomerId, with a flag marking it as important.
 */
namespace PowderCoating.Core.Entities
{
    public class CustomerNote : BaseEntity
    {
        public int CustomerId { get; set; }
        public string Note { get; set; } = string.Empty;
        public bool IsImportant { get; set; }

        // Navigation properties
        public virtual Customer Customer { get; set; } = null!;
    }
}
