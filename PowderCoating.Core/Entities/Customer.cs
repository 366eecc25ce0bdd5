/*
 * Holds a customer's contact, address, tax, credit and notification data. It is the parent of the
 * customer's jobs, quotes, notes, notification logs and invoices. CreditBalance is kept as a
 * stored amount separate from CurrentBalance, and both are plain fields this class never
 * recomputes.
 */
using PowderCoating.Core.Entities;

namespace PowderCoating.Core.Entities;

public class Customer : BaseEntity
{
    public string? CompanyName { get; set; }
    public string? ContactFirstName { get; set; }
    public string? ContactLastName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? MobilePhone { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; } = "USA";
    public bool IsCommercial { get; set; }
    public string? TaxId { get; set; }
    public decimal CreditLimit { get; set; }
    public decimal CurrentBalance { get; set; }
    public decimal CreditBalance { get; set; }
    public string? PaymentTerms { get; set; }
    public int? PricingTierId { get; set; }
    public bool IsTaxExempt { get; set; } = false;
    /// <summary>
    /// The certificate file's bytes are stored on the customer row itself. Its content type and
    /// file name are kept alongside so the file can be served back as it was uploaded.
    /// </summary>
    public byte[]? TaxExemptCertificateData { get; set; }
    public string? TaxExemptCertificateContentType { get; set; }
    public string? TaxExemptCertificateFileName { get; set; }
    
    public virtual PricingTier? PricingTier { get; set; }
    
    public string? GeneralNotes { get; set; }
    public DateTime? LastContactDate { get; set; }
    public bool IsActive { get; set; } = true;
    
    // Notification preferences
    public bool NotifyByEmail { get; set; } = true;
    public bool NotifyBySms { get; set; } = false;
    /// <summary>
    /// Each new instance gets a 32-character hex string from a fresh GUID in "N" format, which has
    /// no dashes. The token therefore exists at construction, before any database save.
    /// </summary>
    public string UnsubscribeToken { get; set; } = Guid.NewGuid().ToString("N");

    // SMS consent (TCPA compliance)
    public DateTime? SmsConsentedAt { get; set; }
    public string? SmsConsentMethod { get; set; }

    public virtual ICollection<Job> Jobs { get; set; } = new List<Job>();
    public virtual ICollection<Quote> Quotes { get; set; } = new List<Quote>();
    public virtual ICollection<CustomerNote> CustomerNotes { get; set; } = new List<CustomerNote>();
    public virtual ICollection<NotificationLog> NotificationLogs { get; set; } = new List<NotificationLog>();
    public virtual ICollection<Invoice> Invoices { get; set; } = new List<Invoice>();
}
