using PowderCoating.Core.Enums;

namespace PowderCoating.Core.Entities;

/// <summary>
/// Represents a price quote for a customer.
/// </summary>
public class Quote : BaseEntity
{
    /// <summary>
    /// Unique quote number (e.g., Q-2024-0001)
    /// </summary>
    public string QuoteNumber { get; set; } = string.Empty;

    /// <summary>
    /// FK to Customer (nullable for prospect quotes)
    /// </summary>
    public int? CustomerId { get; set; }

    /// <summary>
    /// FK to ApplicationUser who prepared the quote
    /// </summary>
    public string? PreparedById { get; set; }

    /// <summary>
    /// Optional vendor linked to the quote (set by the CSV import); no navigation.
    /// </summary>
    public int? VendorId { get; set; }

    #region Prospect Information (for quotes without customers)
    /// <summary>
    /// Prospect's company name (if no customer record)
    /// </summary>
    public string? ProspectCompanyName { get; set; }

    /// <summary>
    /// Prospect's contact name
    /// </summary>
    public string? ProspectContactName { get; set; }

    /// <summary>
    /// Prospect's email address
    /// </summary>
    public string? ProspectEmail { get; set; }

    /// <summary>
    /// Prospect's phone number
    /// </summary>
    public string? ProspectPhone { get; set; }

    /// <summary>
    /// Prospect's address
    /// </summary>
    public string? ProspectAddress { get; set; }

    /// <summary>
    /// Prospect's city
    /// </summary>
    public string? ProspectCity { get; set; }

    /// <summary>
    /// Prospect's state
    /// </summary>
    public string? ProspectState { get; set; }

    /// <summary>
    /// Prospect's zip code
    /// </summary>
    public string? ProspectZipCode { get; set; }
    #endregion

    /// <summary>
    /// FK to QuoteStatusLookup.
    /// </summary>
    public int QuoteStatusId { get; set; }

    /// <summary>
    /// Behaviour keys off the lookup's flags such as IsApprovedStatus and IsDraftStatus, not its
    /// name.
    /// </summary>
    public virtual QuoteStatusLookup QuoteStatus { get; set; } = null!;

    /// <summary>
    /// FK to OvenCost — selected oven for this quote. Null when no oven has been priced in yet.
    /// </summary>
    public int? OvenCostId { get; set; }
    /// <summary>
    /// Supplies CostPerHour and the default cycle when OvenCycleMinutes is null.
    /// </summary>
    public virtual OvenCost? OvenCost { get; set; }

    /// <summary>
    /// Cure time in minutes, stored once at the quote level.
    /// Null means "use the oven's DefaultCycleMinutes".
    /// </summary>
    public int? OvenCycleMinutes { get; set; }

    /// <summary>
    /// Number of oven runs (passes) for this order. Defaults to 1.
    /// </summary>
    public int OvenBatches { get; set; } = 1;

    /// <summary>
    /// Whether this is a commercial job (higher surface area thresholds in buckets 5-14)
    /// </summary>
    public bool IsCommercial { get; set; }

    /// <summary>
    /// Whether a rush job fee should apply
    /// </summary>
    public bool IsRushJob { get; set; }

    /// <summary>
    /// Defaults to creation time in UTC.
    /// </summary>
    public DateTime QuoteDate { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Null means the quote never expires.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }
    /// <summary>
    /// Set when the quote is sent, the same step that issues ApprovalToken.
    /// </summary>
    public DateTime? SentDate { get; set; }
    /// <summary>
    /// Customer approval time.
    /// </summary>
    public DateTime? ApprovedDate { get; set; }

    #region Financial Calculations
    /// <summary>
    /// Sum of all line item totals (before fees, discount, tax)
    /// </summary>
    public decimal ItemsSubtotal { get; set; }

    /// <summary>
    /// Cost for oven batches (calculated based on oven type and count)
    /// </summary>
    public decimal OvenBatchCost { get; set; }

    /// <summary>
    /// Fixed dollar amount for shop supplies (gas, propane, misc consumables).
    /// </summary>
    public decimal ShopSuppliesAmount { get; set; }

    /// <summary>
    /// **Legacy** — percent-based shop supplies. Column kept so existing rows don't break;
    /// new quotes leave this at 0 and use ShopSuppliesAmount.
    /// </summary>
    public decimal ShopSuppliesPercent { get; set; }

    /// <summary>
    /// Fixed dollar amount for miscellaneous consumables (tape, masking, sandpaper).
    /// </summary>
    public decimal OverheadAmount { get; set; }

    /// <summary>
    /// **Legacy** — same shape change as ShopSuppliesPercent above. Kept on the
    /// schema for older quotes; new quotes leave this at 0 and use OverheadAmount
    /// as a fixed dollar value.
    /// </summary>
    public decimal OverheadPercent { get; set; }

    /// <summary>
    /// Fixed dollar amount added as quoted profit.
    /// </summary>
    public decimal ProfitMargin { get; set; }

    /// <summary>
    /// **Legacy** — third sibling move from percent-based to fixed-amount inputs.
    /// Kept on the schema so old quotes still total out; new quotes leave this
    /// at 0 and write to ProfitMargin.
    /// </summary>
    public decimal ProfitPercent { get; set; }

    /// <summary>
    /// Subtotal before discount and tax (items + oven + shop supplies + overhead + profit margin)
    /// </summary>
    public decimal SubTotal { get; set; }

    /// <summary>
    /// Type of discount applied (None, Percentage, or FixedAmount)
    /// </summary>
    public DiscountType DiscountType { get; set; }

    /// <summary>
    /// Discount value (either percentage or dollar amount depending on DiscountType)
    /// </summary>
    public decimal DiscountValue { get; set; }

    /// <summary>
    /// Percentage discount applied (0-100), calculated from DiscountType
    /// </summary>
    public decimal DiscountPercent { get; set; }

    /// <summary>
    /// Fixed dollar discount amount
    /// </summary>
    public decimal DiscountAmount { get; set; }

    /// <summary>
    /// Reason for discount
    /// </summary>
    public string? DiscountReason { get; set; }

    /// <summary>
    /// Tax rate percentage
    /// </summary>
    public decimal TaxPercent { get; set; }

    /// <summary>
    /// Calculated tax amount
    /// </summary>
    public decimal TaxAmount { get; set; }

    /// <summary>
    /// Rush job fee amount
    /// </summary>
    public decimal RushFee { get; set; }

    /// <summary>
    /// Final total (subtotal - discount + tax + rush fee)
    /// </summary>
    public decimal Total { get; set; }
    #endregion

    #region Deposit & Payment
    /// <summary>
    /// Whether a deposit is required before work begins
    /// </summary>
    public bool RequiresDeposit { get; set; }

    /// <summary>
    /// Deposit as a percentage of the estimated total.
    /// 0 means "use whatever the shop setting currently is".
    /// </summary>
    public decimal DepositPercent { get; set; }
    #endregion

    #region Customer Approval Workflow
    /// <summary>
    /// Token for the public deposit-payment link; treat it as a credential and don't log it.
    /// </summary>
    public string? DepositPaymentLinkToken { get; set; }
    /// <summary>
    /// Link stops working after this time; null means no link has been issued.
    /// </summary>
    public DateTime? DepositPaymentLinkExpiresAt { get; set; }
    #endregion

    /// <summary>
    /// Deposit collected so far, compared against DepositPercent of Total.
    /// </summary>
    public decimal DepositAmountPaid { get; set; }
    /// <summary>
    /// Payment processor reference for the deposit charge, used to reconcile or refund it.
    /// </summary>
    public string? DepositPaymentIntentId { get; set; }

    /// <summary>
    /// Free-text description of the work.
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// Terms text shown to the customer.
    /// </summary>
    public string? Terms { get; set; }
    /// <summary>
    /// Free-form notes.
    /// </summary>
    public string? Notes { get; set; }
    /// <summary>
    /// Customer's own purchase order number, kept for their reference.
    /// </summary>
    public string? CustomerPO { get; set; }

    /// <summary>
    /// Tags for segmenting quotes, stored as a comma-separated string.
    /// </summary>
    public string? Tags { get; set; }

    /// <summary>
    /// FK to Job if pushed to production, null otherwise
    /// </summary>
    public int? ConvertedToJobId { get; set; }

    /// <summary>
    /// Timestamp when quote was pushed to production
    /// </summary>
    public DateTime? ConvertedDate { get; set; }

    /// <summary>
    /// Email-approval token. Null until the quote is Sent.
    /// </summary>
    public string? ApprovalToken { get; set; }
    /// <summary>
    /// Token stops working after this time even if unused.
    /// </summary>
    public DateTime? ApprovalTokenExpiresAt { get; set; }
    /// <summary>
    /// Set once the token has been used.
    /// </summary>
    public DateTime? ApprovalTokenUsedAt { get; set; }

    /// <summary>
    /// Reason captured when the customer clicks Decline on the approval page.
    /// </summary>
    public string? DeclineReason { get; set; }
    /// <summary>
    /// Client IP captured with a decline, as evidence of who declined.
    /// </summary>
    public string? DeclinedByIp { get; set; }

    // Navigation properties
    public virtual Job? ConvertedToJob { get; set; }
    /// <summary>
    /// Null for prospect quotes, which use the Prospect fields instead.
    /// </summary>
    public virtual Customer? Customer { get; set; }
    /// <summary>
    /// Navigation for PreparedById.
    /// </summary>
    public virtual ApplicationUser? PreparedBy { get; set; }

    /// <summary>
    /// Line items; ItemsSubtotal is their total summed.
    /// </summary>
    public virtual ICollection<QuoteItem> QuoteItems { get; set; } = new List<QuoteItem>();
    /// <summary>
    /// Quote-level prep services, separate from the per-item prep on each line.
    /// </summary>
    public virtual ICollection<QuotePrepService> QuotePrepServices { get; set; } = new List<QuotePrepService>();
    /// <summary>
    /// Photos attached to the quote.
    /// </summary>
    public virtual ICollection<QuotePhoto> QuotePhotos { get; set; } = new List<QuotePhoto>();
}
