/*
 * Maps the application's entities, together with the ASP.NET Core Identity user tables, onto a SQL
 * Server database and scopes what queries return to one tenant company. When EF Core builds the
 * model, OnModelCreating attaches soft-delete and company filters, then sets relationships, delete
 * rules, indexes, decimal column types and seed rows. The company filters read the request's user,
 * role and session through CurrentCompanyId and IsPlatformAdmin each time a query runs. On the
 * write side, SaveChangesAsync stamps creation and update fields and fills a missing company id
 * from ITenantContext before EF Core writes the rows.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace PowderCoating.Infrastructure.Data;

/// <summary>
/// Because this derives from IdentityDbContext, the Identity tables for ApplicationUser share this
/// model and database with the tenant data. base.OnModelCreating has to run before anything below
/// adds relationships to ApplicationUser, so that the Identity mappings already exist.
/// </summary>
public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
{
    /// <summary>
    /// Gives the query filters and the save step access to the current request. It is null under
    /// the options-only constructor, and HttpContext is null when no request is active, so every ?.
    /// chain below then yields null or false.
    /// </summary>
    private readonly IHttpContextAccessor? _httpContextAccessor;
    /// <summary>
    /// Used only at save time, to resolve ITenantContext on each save rather than holding it. It is
    /// null under the options-only constructor, and new rows then get no automatic company id.
    /// </summary>
    private readonly IServiceProvider? _serviceProvider;

    /// <summary>
    /// With this constructor both fields stay null. CurrentCompanyId returns null and IsSuperAdmin
    /// is false, so each tenant filter matches no row whose CompanyId holds a value, and saves set
    /// no CreatedBy, UpdatedBy or company id.
    /// </summary>
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Supplies the request accessor and the service provider that the company filters and the
    /// save-time stamping depend on. The options-only constructor above leaves both unset.
    /// </summary>
    public ApplicationDbContext(
        DbContextOptions<ApplicationDbContext> options,
        IHttpContextAccessor httpContextAccessor,
        IServiceProvider serviceProvider)
        : base(options)
    {
        _httpContextAccessor = httpContextAccessor;
        _serviceProvider = serviceProvider;
    }

    // Helper to get current company ID from the authenticated user or impersonation
    private int? CurrentCompanyId
    {
        // Each query evaluates this property afresh, because EF Core reads context members used in
        // a query filter from the context instance at query time, not once when it builds the
        // model. Resolution order: an unauthenticated caller gets null; a SuperAdmin with
        // ImpersonatingCompanyId in session gets that id; anyone else gets the CompanyId claim
        // parsed as int, so "12" gives 12 and "abc" gives null.
        get
        {
            // Comparing with != true treats a missing accessor, request, user or identity the same
            // as an unauthenticated user. Past this check those objects are known to be non-null,
            // which is why the lines below dereference HttpContext and User without ?.
            if (_httpContextAccessor?.HttpContext?.User?.Identity?.IsAuthenticated != true)
                return null;

            // If user is SuperAdmin, check if they're impersonating another company
            if (_httpContextAccessor.HttpContext.User.IsInRole("SuperAdmin"))
            {
                // The session value takes precedence over the user's own claim. A SuperAdmin whose
                // CompanyId claim is 1 but whose session holds 7 resolves to 7, and is then no
                // longer treated as a platform admin.
                var impersonatingCompanyId = _httpContextAccessor.HttpContext.Session?.GetInt32("ImpersonatingCompanyId");
                // When the session key is absent, control falls through to the claim. Removing the
                // key from the session is therefore enough to end impersonation without touching
                // the user's claims.
                if (impersonatingCompanyId.HasValue)
                    return impersonatingCompanyId.Value;
            }

            // Otherwise, use their assigned company
            var companyIdClaim = _httpContextAccessor.HttpContext.User.FindFirst("CompanyId")?.Value;
            // TryParse turns an empty or non-numeric claim into null instead of throwing. A
            // malformed claim therefore behaves like having no company: tenant-scoped queries then
            // match no row whose CompanyId holds a value.
            return companyIdClaim != null && int.TryParse(companyIdClaim, out var companyId) ? companyId : null;
        }
    }

    // Helper to check if current user is SuperAdmin
    private bool IsSuperAdmin =>
        _httpContextAccessor?.HttpContext?.User?.IsInRole("SuperAdmin") ?? false;

    // Helper to check if SuperAdmin is viewing platform company (CompanyId == 1)
    private bool IsPlatformAdmin =>
        IsSuperAdmin && (
            CurrentCompanyId == null ||  // No company resolved
            CurrentCompanyId == 1         // Authenticated as platform admin
        );

    // DbSets
    public DbSet<Company> Companies { get; set; } = null!;
    /// <summary>
    /// Queries through each set, and through navigations that load the same entity types, get the
    /// filters declared in OnModelCreating applied automatically. The exception is a query that
    /// calls IgnoreQueryFilters, which drops both the soft-delete check and the company check.
    /// </summary>
    public DbSet<AiItemPrediction> AiItemPredictions { get; set; } = null!;
    public DbSet<PowderUsageLog> PowderUsageLogs { get; set; } = null!;
    public DbSet<Customer> Customers { get; set; } = null!;
    public DbSet<Job> Jobs { get; set; } = null!;
    public DbSet<JobDailyPriority> JobDailyPriorities { get; set; } = null!;
    public DbSet<JobItem> JobItems { get; set; } = null!;
    public DbSet<JobItemCoat> JobItemCoats { get; set; } = null!;
    public DbSet<JobItemPrepService> JobItemPrepServices { get; set; } = null!;
    public DbSet<JobChangeHistory> JobChangeHistories { get; set; } = null!;
    public DbSet<JobTimeEntry> JobTimeEntries { get; set; } = null!;
    public DbSet<Quote> Quotes { get; set; } = null!;
    public DbSet<QuotePhoto> QuotePhotos { get; set; } = null!;
    public DbSet<QuoteItem> QuoteItems { get; set; } = null!;
    public DbSet<QuoteItemCoat> QuoteItemCoats { get; set; } = null!;
    public DbSet<QuoteItemPrepService> QuoteItemPrepServices { get; set; } = null!;
    public DbSet<QuoteChangeHistory> QuoteChangeHistories { get; set; } = null!;
    public DbSet<InventoryItem> InventoryItems { get; set; } = null!;
    public DbSet<InventoryTransaction> InventoryTransactions { get; set; } = null!;
    public DbSet<InventoryCategoryLookup> InventoryCategoryLookups { get; set; } = null!;
    public DbSet<Equipment> Equipment { get; set; } = null!;
    public DbSet<OvenCost> OvenCosts { get; set; } = null!;
    public DbSet<OvenBatch> OvenBatches { get; set; } = null!;
    public DbSet<OvenBatchItem> OvenBatchItems { get; set; } = null!;
    public DbSet<MaintenanceRecord> MaintenanceRecords { get; set; } = null!;
    public DbSet<Vendor> Vendors { get; set; } = null!;
    public DbSet<ShopWorker> ShopWorkers { get; set; } = null!;
    public DbSet<ShopWorkerRoleCost> ShopWorkerRoleCosts { get; set; } = null!;
    public DbSet<ReworkRecord> ReworkRecords { get; set; } = null!;
    public DbSet<Refund> Refunds { get; set; } = null!;
    public DbSet<CreditMemo> CreditMemos { get; set; } = null!;
    public DbSet<CreditMemoApplication> CreditMemoApplications { get; set; } = null!;
    public DbSet<GiftCertificate> GiftCertificates { get; set; } = null!;
    public DbSet<GiftCertificateRedemption> GiftCertificateRedemptions { get; set; } = null!;
    public DbSet<JobPhoto> JobPhotos { get; set; } = null!;
    public DbSet<JobNote> JobNotes { get; set; } = null!;
    public DbSet<CustomerNote> CustomerNotes { get; set; } = null!;
    public DbSet<JobStatusHistory> JobStatusHistory { get; set; } = null!;
    public DbSet<PricingTier> PricingTiers { get; set; } = null!;
    public DbSet<CompanyOperatingCosts> CompanyOperatingCosts { get; set; } = null!;
    public DbSet<CompanyPreferences> CompanyPreferences { get; set; } = null!;
    public DbSet<JobStatusLookup> JobStatusLookups { get; set; } = null!;
    public DbSet<JobPriorityLookup> JobPriorityLookups { get; set; } = null!;
    public DbSet<QuoteStatusLookup> QuoteStatusLookups { get; set; } = null!;
    public DbSet<AppointmentStatusLookup> AppointmentStatusLookups { get; set; } = null!;
    public DbSet<AppointmentTypeLookup> AppointmentTypeLookups { get; set; } = null!;
    public DbSet<PrepService> PrepServices { get; set; } = null!;
    public DbSet<QuotePrepService> QuotePrepServices { get; set; } = null!;
    public DbSet<JobPrepService> JobPrepServices { get; set; } = null!;
    public DbSet<Appointment> Appointments { get; set; } = null!;
    public DbSet<CatalogCategory> CatalogCategories { get; set; } = null!;
    public DbSet<CatalogItem> CatalogItems { get; set; } = null!;

    // Notifications
    public DbSet<NotificationLog> NotificationLogs { get; set; } = null!;
    public DbSet<NotificationTemplate> NotificationTemplates { get; set; } = null!;

    // Subscription billing
    public DbSet<SubscriptionPlanConfig> SubscriptionPlanConfigs { get; set; } = null!;

    // Bug Reports
    public DbSet<BugReport> BugReports { get; set; } = null!;
    public DbSet<BugReportAttachment> BugReportAttachments { get; set; } = null!;

    // Financial entities
    public DbSet<Invoice> Invoices { get; set; } = null!;
    public DbSet<InvoiceItem> InvoiceItems { get; set; } = null!;
    public DbSet<Payment> Payments { get; set; } = null!;
    public DbSet<Deposit> Deposits { get; set; } = null!;
    public DbSet<PurchaseOrder> PurchaseOrders { get; set; } = null!;
    public DbSet<PurchaseOrderItem> PurchaseOrderItems { get; set; } = null!;
    public DbSet<Account> Accounts { get; set; } = null!;
    public DbSet<Bill> Bills { get; set; } = null!;
    public DbSet<BillLineItem> BillLineItems { get; set; } = null!;
    public DbSet<BillPayment> BillPayments { get; set; } = null!;
    public DbSet<Expense> Expenses { get; set; } = null!;

    // Job Templates
    public DbSet<JobTemplate> JobTemplates { get; set; } = null!;
    public DbSet<JobTemplateItem> JobTemplateItems { get; set; } = null!;
    public DbSet<JobTemplateItemCoat> JobTemplateItemCoats { get; set; } = null!;
    public DbSet<JobTemplateItemPrepService> JobTemplateItemPrepServices { get; set; } = null!;

    // Audit logs
    public DbSet<AuditLog> AuditLogs { get; set; } = null!;

    // Platform-wide entities
    public DbSet<Announcement> Announcements { get; set; } = null!;
    /// <summary>
    /// OnModelCreating gives none of these platform-wide sets a company filter.
    /// ManufacturerLookupPattern gets only the soft-delete check, so queries on these sets return
    /// rows regardless of the caller's company.
    /// </summary>
    public DbSet<AnnouncementDismissal> AnnouncementDismissals { get; set; } = null!;
    public DbSet<ReleaseNote> ReleaseNotes { get; set; } = null!;
    public DbSet<ManufacturerLookupPattern> ManufacturerLookupPatterns { get; set; } = null!;
    public DbSet<DashboardTip> DashboardTips { get; set; } = null!;
    public DbSet<PlatformSetting> PlatformSettings { get; set; } = null!;
    public DbSet<StripeWebhookEvent> StripeWebhookEvents { get; set; } = null!;
    public DbSet<InAppNotification> InAppNotifications { get; set; } = null!;

    // Terms acceptance (ToS clickwrap)
    public DbSet<TermsAcceptance> TermsAcceptances { get; set; } = null!;

    // Pending registration sessions
    public DbSet<PendingRegistrationSession> PendingRegistrationSessions { get; set; } = null!;

    /// <summary>
    /// Order matters here: the base Identity mappings come first, then the IEntityTypeConfiguration
    /// classes in this assembly, then the fluent calls below, which win over those classes for any
    /// setting configured twice. The decimal loop then rewrites column types,
    /// ConfigureRelationships adds more links and indexes, and SeedInitialData adds rows. EF Core
    /// caches the model built here per context type, so request state reaches queries only through
    /// the context properties that the filters read.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Apply all entity configurations from the assembly
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ApplicationDbContext).Assembly);

        // Configure global query filters for multi-tenancy and soft delete
        // SuperAdmins bypass CompanyId filter to access all data when viewing platform company
        modelBuilder.Entity<Customer>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Every tenant filter has this shape: a row is visible when it is not soft-deleted and
        // either the caller is a platform admin or the row's CompanyId equals the resolved
        // company. A user whose claim is 4 sees only company 4 rows. A SuperAdmin with claim 1 and
        // no impersonation sees every company. The same SuperAdmin impersonating 7 resolves to 7
        // and sees company 7 only. Soft-deleted rows stay hidden from everyone.
        modelBuilder.Entity<Job>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // HasQueryFilter on an entity type replaces any filter set earlier for that type,
        // including one set by a configuration class applied above. A new condition for an entity
        // must therefore go into its existing lambda; a second call would not add to it.
        modelBuilder.Entity<JobItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Child rows such as item prep services carry their own CompanyId and are filtered on it
        // directly, not through their parent. A child shows up only when its own CompanyId
        // matches, whatever its parent job item's company is.
        modelBuilder.Entity<JobItemPrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // IsPlatformAdmin and CurrentCompanyId are sent as SQL parameters rather than baked into
        // the SQL. One cached query plan therefore serves every tenant, and only the parameter
        // values change from request to request.
        modelBuilder.Entity<JobChangeHistory>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Quote>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<AiItemPrediction>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<PowderUsageLog>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuoteItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuoteItemCoat>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuoteItemPrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuoteChangeHistory>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuotePhoto>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<InventoryItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<InventoryTransaction>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Lookup tables are scoped per company as well. A category, status or priority row whose
        // CompanyId differs from the caller's is hidden, even when a visible row refers to it.
        modelBuilder.Entity<InventoryCategoryLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Equipment>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<MaintenanceRecord>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Vendor>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<PricingTier>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobPhoto>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobNote>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<CustomerNote>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobStatusHistory>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<ShopWorker>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<ShopWorkerRoleCost>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<ReworkRecord>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Refund>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<CreditMemo>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<CreditMemoApplication>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<GiftCertificate>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<GiftCertificateRedemption>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobTemplate>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobTemplateItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobTemplateItemCoat>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobTemplateItemPrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<CatalogCategory>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<CatalogItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Appointment>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<AppointmentStatusLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<NotificationLog>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<NotificationTemplate>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<AppointmentTypeLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobStatusLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobPriorityLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuoteStatusLookup>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<PrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<QuotePrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<JobPrepService>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Company entity itself - exclude soft-deleted companies
        modelBuilder.Entity<Company>()
            .HasQueryFilter(e => !e.IsDeleted);

        // Oven entities
        modelBuilder.Entity<OvenCost>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<OvenBatch>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<OvenBatchItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Soft delete only
        modelBuilder.Entity<CompanyOperatingCosts>()
            .HasQueryFilter(e => !e.IsDeleted);

        // These sets check IsDeleted only, so queries on them return rows for all companies. Any
        // narrowing to a single company has to be written into the query itself.
        modelBuilder.Entity<CompanyPreferences>()
            .HasQueryFilter(e => !e.IsDeleted);

        modelBuilder.Entity<SubscriptionPlanConfig>()
            .HasQueryFilter(e => !e.IsDeleted);

        // Bug Report entities
        modelBuilder.Entity<BugReport>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Attachments are filtered by IsDeleted only. Querying this set directly returns
        // attachments of every company's reports, whereas loading them through a BugReport only
        // reaches reports that passed that report's company filter.
        modelBuilder.Entity<BugReportAttachment>()
            .HasQueryFilter(e => !e.IsDeleted);

        // Financial entities - tenant-scoped
        modelBuilder.Entity<Invoice>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<InvoiceItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<Payment>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Invoices are normally hidden by IsDeleted rather than removed. The SetNull rule below
        // clears AppliedToInvoiceId only when an invoice row is physically deleted, so a deposit
        // keeps its link to a soft-deleted invoice.
        modelBuilder.Entity<Deposit>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Deposit's optional FK to Invoice: AppliedToInvoiceId is nulled when the invoice is deleted.
        modelBuilder.Entity<Deposit>()
            .HasOne(d => d.AppliedToInvoice)
            .WithMany()
            .HasForeignKey(d => d.AppliedToInvoiceId)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.Entity<PurchaseOrder>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        modelBuilder.Entity<PurchaseOrderItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Account (COA) — tenant-scoped
        modelBuilder.Entity<Account>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Bill AP entities — tenant-scoped
        modelBuilder.Entity<Bill>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));
        modelBuilder.Entity<BillLineItem>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));
        modelBuilder.Entity<BillPayment>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Expense (quick-spend non-AP) — tenant-scoped
        modelBuilder.Entity<Expense>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // ManufacturerLookupPattern is intentionally platform-wide. Soft-delete filter still applies.
        modelBuilder.Entity<ManufacturerLookupPattern>()
            .HasQueryFilter(e => !e.IsDeleted);

        // InAppNotification uses the same CompanyId filter as other tenant-scoped entities.
        modelBuilder.Entity<InAppNotification>()
            .HasQueryFilter(e => !e.IsDeleted && (IsPlatformAdmin || e.CompanyId == CurrentCompanyId));

        // Configure relationships
        // Self-referencing account hierarchy
        modelBuilder.Entity<Account>()
            .HasOne(a => a.ParentAccount)
            .WithMany(a => a.SubAccounts)
            .HasForeignKey(a => a.ParentAccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // Vendor's optional default-expense-account FK: nulled out on account deletion.
        modelBuilder.Entity<Vendor>()
            .HasOne(s => s.DefaultExpenseAccount)
            .WithMany()
            .HasForeignKey(s => s.DefaultExpenseAccountId)
            .OnDelete(DeleteBehavior.SetNull);

        // Bill FK to its AP account.
        // Restrict so SQL Server's multi-cascade-path rule is satisfied.
        modelBuilder.Entity<Bill>()
            .HasOne(b => b.APAccount)
            .WithMany(a => a.Bills)
            .HasForeignKey(b => b.APAccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // The bill, bill-payment and expense links to Account are all Restrict. An account still
        // referenced by any of them cannot be hard-deleted: the database rejects the DELETE and
        // SaveChanges throws.
        modelBuilder.Entity<BillLineItem>()
            .HasOne(li => li.Account)
            .WithMany(a => a.BillLineItems)
            .HasForeignKey(li => li.AccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // BillPayment to its bank account.
        modelBuilder.Entity<BillPayment>()
            .HasOne(bp => bp.BankAccount)
            .WithMany(a => a.BillPayments)
            .HasForeignKey(bp => bp.BankAccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // A vendor that still has bill payments cannot be hard-deleted. Those payments have to be
        // removed or moved to another vendor first.
        modelBuilder.Entity<BillPayment>()
            .HasOne(bp => bp.Vendor)
            .WithMany(s => s.BillPayments)
            .HasForeignKey(bp => bp.VendorId)
            .OnDelete(DeleteBehavior.Restrict);

        // Expense entity FK relationships.
        modelBuilder.Entity<Expense>()
            .HasOne(e => e.ExpenseAccount)
            .WithMany(a => a.Expenses)
            .HasForeignKey(e => e.ExpenseAccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // Expense points at Account twice, once as the expense account and once as the paying
        // account. SQL Server rejects two cascade paths between the same pair of tables, so both
        // stay Restrict. Each maps to its own inverse collection so that EF Core keeps the two
        // relationships apart.
        modelBuilder.Entity<Expense>()
            .HasOne(e => e.PaymentAccount)
            .WithMany(a => a.ExpensePaymentAccounts)
            .HasForeignKey(e => e.PaymentAccountId)
            .OnDelete(DeleteBehavior.Restrict);

        // Payment's optional deposit account.
        modelBuilder.Entity<Payment>()
            .HasOne(p => p.DepositAccount)
            .WithMany()
            .HasForeignKey(p => p.DepositAccountId)
            .OnDelete(DeleteBehavior.NoAction);

        // Optional invoice-level sales-tax account.
        modelBuilder.Entity<Invoice>()
            .HasOne(i => i.SalesTaxAccount)
            .WithMany()
            .HasForeignKey(i => i.SalesTaxAccountId)
            .OnDelete(DeleteBehavior.NoAction);

        // Optional per-item account links.
        modelBuilder.Entity<InvoiceItem>()
            .HasOne(ii => ii.RevenueAccount)
            .WithMany()
            .HasForeignKey(ii => ii.RevenueAccountId)
            .OnDelete(DeleteBehavior.NoAction);
        // NoAction puts no delete rule in the database, which on SQL Server acts like Restrict:
        // deleting an account that an inventory item still points to fails. WithMany() with no
        // argument declares the link without adding a collection to Account.
        modelBuilder.Entity<InventoryItem>()
            .HasOne(i => i.InventoryAccount)
            .WithMany()
            .HasForeignKey(i => i.InventoryAccountId)
            .OnDelete(DeleteBehavior.NoAction);
        // The second link from InventoryItem to Account, for cost of goods, is also NoAction.
        // Neither of the two links adds a cascade path from Account.
        modelBuilder.Entity<InventoryItem>()
            .HasOne(i => i.CogsAccount)
            .WithMany()
            .HasForeignKey(i => i.CogsAccountId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<CatalogItem>()
            .HasOne(ci => ci.RevenueAccount)
            .WithMany()
            .HasForeignKey(ci => ci.RevenueAccountId)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CatalogItem>()
            .HasOne(ci => ci.CogsAccount)
            .WithMany()
            .HasForeignKey(ci => ci.CogsAccountId)
            .OnDelete(DeleteBehavior.NoAction);

        // Performance indexes
        modelBuilder.Entity<Job>().HasIndex(j => j.DueDate);
        // Single-column date indexes help date-range searches across all companies. Searches
        // narrowed to one company can use the (CompanyId, date) composite indexes declared in
        // ConfigureRelationships.
        modelBuilder.Entity<Job>().HasIndex(j => j.ScheduledDate);
        // Leads with the two columns every tenant filter tests, CompanyId and then IsDeleted. A
        // filtered Job query can therefore seek directly to one company's live rows.
        modelBuilder.Entity<Job>().HasIndex(j => new { j.CompanyId, j.IsDeleted }); // Filtered queries

        modelBuilder.Entity<Quote>().HasIndex(q => q.ExpirationDate);
        modelBuilder.Entity<Quote>().HasIndex(q => new { q.CompanyId, q.IsDeleted }); // Filtered queries

        // Financial indexes
        modelBuilder.Entity<Invoice>().HasIndex(i => i.Status);
        modelBuilder.Entity<Invoice>().HasIndex(i => i.DueDate);
        modelBuilder.Entity<Invoice>().HasIndex(i => i.InvoiceDate);
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.CompanyId, i.IsDeleted }); // Filtered queries

        // Invoice number must be unique per company.
        modelBuilder.Entity<Invoice>().HasIndex(i => new { i.CompanyId, i.InvoiceNumber })
            .IsUnique().HasFilter(null);

        // Credit memo number must be unique per company.
        modelBuilder.Entity<CreditMemo>().HasIndex(m => new { m.CompanyId, m.MemoNumber })
            .IsUnique().HasFilter(null);

        // Gift certificate code must be unique per company.
        modelBuilder.Entity<GiftCertificate>().HasIndex(gc => new { gc.CompanyId, gc.CertificateCode })
            .IsUnique().HasFilter(null);

        modelBuilder.Entity<Payment>().HasIndex(p => p.PaymentDate);

        modelBuilder.Entity<MaintenanceRecord>().HasIndex(m => m.Status);
        modelBuilder.Entity<MaintenanceRecord>().HasIndex(m => m.ScheduledDate);

        // ScheduledDate leads this index, so it serves date-range scans that may also narrow by
        // status. It does not help a search on status alone.
        modelBuilder.Entity<OvenBatch>().HasIndex(o => new { o.ScheduledDate, o.Status });

        modelBuilder.Entity<Job>().HasIndex(j => j.JobStatusId); // Foreign key for status filtering
        modelBuilder.Entity<Job>().HasIndex(j => j.JobPriorityId); // Foreign key for priority filtering
        modelBuilder.Entity<Quote>().HasIndex(q => q.QuoteStatusId); // Foreign key for status filtering

        modelBuilder.Entity<Bill>().HasIndex(b => b.Status);
        modelBuilder.Entity<Bill>().HasIndex(b => b.DueDate);
        modelBuilder.Entity<Bill>().HasIndex(b => new { b.CompanyId, b.Status });

        modelBuilder.Entity<Appointment>().HasIndex(a => a.ScheduledStartTime);
        modelBuilder.Entity<Appointment>().HasIndex(a => new { a.CompanyId, a.AppointmentStatusId });

        modelBuilder.Entity<InventoryItem>().HasIndex(i => i.IsActive);
        modelBuilder.Entity<InventoryItem>().HasIndex(i => new { i.CompanyId, i.IsActive });

        // Inventory transaction indexes for fast type/date filtering
        modelBuilder.Entity<InventoryTransaction>().HasIndex(t => new { t.TransactionType, t.TransactionDate });

        // Audit log indexes
        modelBuilder.Entity<AuditLog>().HasIndex(a => new { a.CompanyId, a.Timestamp });
        // Lets the audit trail of a single record be found by its entity type and id. The
        // (CompanyId, Timestamp) index above serves time-ordered listings for one company.
        modelBuilder.Entity<AuditLog>().HasIndex(a => new { a.EntityType, a.EntityId });

        // Announcement dismissals: one row per user per announcement, enforced server-side.
        modelBuilder.Entity<AnnouncementDismissal>()
            .HasOne(d => d.Announcement)
            .WithMany(a => a.Dismissals)
            .HasForeignKey(d => d.AnnouncementId)
            .OnDelete(DeleteBehavior.Cascade);
        // A second dismissal for the same user and announcement fails with a unique-key violation
        // on save instead of creating a duplicate row. The cascade above removes all dismissals
        // when an announcement row is deleted.
        modelBuilder.Entity<AnnouncementDismissal>()
            .HasIndex(d => new { d.AnnouncementId, d.UserId })
            .IsUnique();

        // Configure decimal precision for all decimal properties
        foreach (var property in modelBuilder.Model.GetEntityTypes()
            .SelectMany(t => t.GetProperties())
            .Where(p => p.ClrType == typeof(decimal) || p.ClrType == typeof(decimal?)))
        {
            // The loop runs after every entity above is registered, so it overrides any precision
            // set by configuration classes or earlier fluent calls. Every decimal becomes 18
            // digits with 2 after the point, so the largest storable value is
            // 9,999,999,999,999,999.99. A property that needs more decimal places must get its
            // column type after this loop, for example in ConfigureRelationships, or it is stored
            // with only two places.
            property.SetColumnType("decimal(18,2)");
        }

        // Configure relationships
        ConfigureRelationships(modelBuilder);

        // Seed initial pricing tiers
        SeedInitialData(modelBuilder);
    }

    /// <summary>
    /// Runs after the decimal column types are set, so any column type configured here is final.
    /// Many links use Restrict or NoAction so that SQL Server never sees two cascade paths to the
    /// same table. Cascade is kept for pure child rows such as coats, prep services, invoice lines
    /// and batch items, and SetNull for optional pointers whose target may be removed.
    /// </summary>
    private void ConfigureRelationships(ModelBuilder modelBuilder)
    {
        // AI Prediction relationships for both QuoteItem and JobItem
        modelBuilder.Entity<QuoteItem>()
            .HasOne(qi => qi.AiPrediction)
            .WithMany()
            .HasForeignKey(qi => qi.AiPredictionId)
            .OnDelete(DeleteBehavior.NoAction); // NoAction to avoid cascade cycles

        // QuoteItem and JobItem both point at AiItemPrediction. With NoAction on both, a
        // prediction that any item references cannot be hard-deleted, and no delete path runs from
        // predictions into items.
        modelBuilder.Entity<JobItem>()
            .HasOne(ji => ji.AiPrediction)
            .WithMany()
            .HasForeignKey(ji => ji.AiPredictionId)
            .OnDelete(DeleteBehavior.NoAction); // NoAction to avoid cascade cycles

        // PowderUsageLog relationships
        modelBuilder.Entity<PowderUsageLog>()
            .HasOne(l => l.Job)
            .WithMany()
            .HasForeignKey(l => l.JobId)
            .OnDelete(DeleteBehavior.NoAction);

        // A usage log can point to a job, a job item, a coat, an inventory item and an inventory
        // transaction. All five links are NoAction, so none of those rows can be hard-deleted
        // while a log references it.
        modelBuilder.Entity<PowderUsageLog>()
            .HasOne(l => l.JobItem)
            .WithMany()
            .HasForeignKey(l => l.JobItemId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<PowderUsageLog>()
            .HasOne(l => l.JobItemCoat)
            .WithMany()
            .HasForeignKey(l => l.JobItemCoatId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<PowderUsageLog>()
            .HasOne(l => l.InventoryItem)
            .WithMany()
            .HasForeignKey(l => l.InventoryItemId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<PowderUsageLog>()
            .HasOne(l => l.InventoryTransaction)
            .WithMany()
            .HasForeignKey(l => l.InventoryTransactionId)
            .OnDelete(DeleteBehavior.NoAction);

        // ApplicationUser to Company relationship
        modelBuilder.Entity<ApplicationUser>()
            .HasOne(u => u.Company)
            .WithMany(c => c.Users)
            .HasForeignKey(u => u.CompanyId)
            .IsRequired()
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if users exist

        // Customer to Company relationship
        modelBuilder.Entity<Customer>()
            .HasOne<Company>()
            .WithMany(c => c.Customers)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if customers exist

        // Job to Company relationship
        modelBuilder.Entity<Job>()
            .HasOne<Company>()
            .WithMany(c => c.Jobs)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if jobs exist

        // Equipment to Company relationship
        modelBuilder.Entity<Equipment>()
            .HasOne<Company>()
            .WithMany(c => c.Equipment)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if equipment exists

        // Quote to Company relationship
        modelBuilder.Entity<Quote>()
            .HasOne<Company>()
            .WithMany(c => c.Quotes)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if quotes exist

        // InventoryItem to Company relationship
        modelBuilder.Entity<InventoryItem>()
            .HasOne<Company>()
            .WithMany(c => c.InventoryItems)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if inventory items exist

        // Vendor to Company relationship
        modelBuilder.Entity<Vendor>()
            .HasOne<Company>()
            .WithMany(c => c.Vendors)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if vendors exist

        // PricingTier to Company relationship
        modelBuilder.Entity<PricingTier>()
            .HasOne<Company>()
            .WithMany(c => c.PricingTiers)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if pricing tiers exist

        // CompanyOperatingCosts - one-to-one with Company
        modelBuilder.Entity<CompanyOperatingCosts>()
            .HasOne(c => c.Company)
            .WithOne(c => c.OperatingCosts)
            .HasForeignKey<CompanyOperatingCosts>(c => c.CompanyId)
            .OnDelete(DeleteBehavior.Cascade);

        // CompanyPreferences - one-to-one with Company
        modelBuilder.Entity<CompanyPreferences>()
            .HasOne(c => c.Company)
            .WithOne(c => c.Preferences)
            .HasForeignKey<CompanyPreferences>(c => c.CompanyId)
            .OnDelete(DeleteBehavior.Cascade);

        // Customer to PricingTier relationship
        modelBuilder.Entity<Customer>()
            .HasOne(c => c.PricingTier)
            .WithMany(p => p.Customers)
            .HasForeignKey(c => c.PricingTierId)
            .OnDelete(DeleteBehavior.SetNull); // Allow setting customer pricing tier to null

        // Job to Customer relationship
        modelBuilder.Entity<Job>()
            .HasOne(j => j.Customer)
            .WithMany(c => c.Jobs)
            .HasForeignKey(j => j.CustomerId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent customer deletion if jobs exist

        // Job to Quote relationship
        modelBuilder.Entity<Job>()
            .HasOne(j => j.Quote)
            .WithOne(q => q.ConvertedToJob)
            .HasForeignKey<Job>(j => j.QuoteId)
            .OnDelete(DeleteBehavior.SetNull); // If quote is deleted, remove the link

        // JobChangeHistory - Foreign key to Job
        modelBuilder.Entity<JobChangeHistory>()
            .HasOne(h => h.Job)
            .WithMany()
            .HasForeignKey(h => h.JobId)
            .OnDelete(DeleteBehavior.Cascade); // Delete history when job is deleted

        // JobChangeHistory - Optional link to user
        modelBuilder.Entity<JobChangeHistory>()
            .HasOne(h => h.ChangedBy)
            .WithMany()
            .HasForeignKey(h => h.ChangedByUserId)
            .OnDelete(DeleteBehavior.Restrict)
            .IsRequired(false);

        // JobChangeHistory - Company relationship
        modelBuilder.Entity<JobChangeHistory>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(h => h.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // Quote to Customer relationship
        modelBuilder.Entity<Quote>()
            .HasOne(q => q.Customer)
            .WithMany(c => c.Quotes)
            .HasForeignKey(q => q.CustomerId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent customer deletion if quotes exist

        // Quote to ApplicationUser (PreparedBy) relationship
        modelBuilder.Entity<Quote>()
            .HasOne(q => q.PreparedBy)
            .WithMany(u => u.PreparedQuotes)
            .HasForeignKey(q => q.PreparedById)
            .OnDelete(DeleteBehavior.SetNull); // Allow setting to null if user is deleted

        // OvenCost configuration (company-specific oven costs)
        modelBuilder.Entity<OvenCost>()
            .HasOne(o => o.Company)
            .WithMany()
            .HasForeignKey(o => o.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if oven costs exist

        // Quote to OvenCost relationship
        modelBuilder.Entity<Quote>()
            .HasOne(q => q.OvenCost)
            .WithMany(o => o.Quotes)
            .HasForeignKey(q => q.OvenCostId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent oven cost deletion if quotes exist

        // Job to OvenCost relationship
        modelBuilder.Entity<Job>()
            .HasOne(j => j.OvenCost)
            .WithMany(o => o.Jobs)
            .HasForeignKey(j => j.OvenCostId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent oven cost deletion if jobs exist

        // QuoteChangeHistory - Foreign key to Quote
        modelBuilder.Entity<QuoteChangeHistory>()
            .HasOne(h => h.Quote)
            .WithMany()
            .HasForeignKey(h => h.QuoteId)
            .OnDelete(DeleteBehavior.Cascade); // Delete history when quote is deleted

        // QuoteChangeHistory - Optional link to user
        modelBuilder.Entity<QuoteChangeHistory>()
            .HasOne(h => h.ChangedBy)
            .WithMany()
            .HasForeignKey(h => h.ChangedByUserId)
            .OnDelete(DeleteBehavior.Restrict)
            .IsRequired(false);

        // QuoteChangeHistory - Company relationship
        modelBuilder.Entity<QuoteChangeHistory>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(h => h.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // QuoteItemCoat to QuoteItem relationship
        modelBuilder.Entity<QuoteItemCoat>()
            .HasOne(c => c.QuoteItem)
            .WithMany(qi => qi.Coats)
            .HasForeignKey(c => c.QuoteItemId)
            .OnDelete(DeleteBehavior.Cascade);

        // QuoteItemPrepService relationships
        modelBuilder.Entity<QuoteItemPrepService>()
            .HasOne(ps => ps.QuoteItem)
            .WithMany(qi => qi.PrepServices)
            .HasForeignKey(ps => ps.QuoteItemId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a quote item cascades to its prep-service rows. The prep service itself,
        // however, cannot be hard-deleted while any quote item uses it, because this side is
        // Restrict.
        modelBuilder.Entity<QuoteItemPrepService>()
            .HasOne(ps => ps.PrepService)
            .WithMany()
            .HasForeignKey(ps => ps.PrepServiceId)
            .OnDelete(DeleteBehavior.Restrict);

        // Like the other per-row company links, this one has no navigation on either side.
        // HasOne<Company>() still makes CompanyId a real foreign key, so a row can only name a
        // company that exists.
        modelBuilder.Entity<QuoteItemPrepService>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(ps => ps.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // QuoteItemCoat to InventoryItem relationship
        modelBuilder.Entity<QuoteItemCoat>()
            .HasOne(c => c.InventoryItem)
            .WithMany()
            .HasForeignKey(c => c.InventoryItemId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent inventory deletion if used in quotes

        // QuoteItemCoat - Company relationship
        modelBuilder.Entity<QuoteItemCoat>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if coats exist

        // InventoryItem to primary Vendor relationship
        modelBuilder.Entity<InventoryItem>()
            .HasOne(i => i.PrimaryVendor)
            .WithMany(s => s.InventoryItems)
            .HasForeignKey(i => i.PrimaryVendorId)
            .OnDelete(DeleteBehavior.SetNull);

        // InventoryItem to InventoryCategoryLookup relationship
        modelBuilder.Entity<InventoryItem>()
            .HasOne(i => i.InventoryCategory)
            .WithMany(c => c.InventoryItems)
            .HasForeignKey(i => i.InventoryCategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        // MaintenanceRecord to Equipment relationship
        modelBuilder.Entity<MaintenanceRecord>()
            .HasOne(m => m.Equipment)
            .WithMany(e => e.MaintenanceRecords)
            .HasForeignKey(m => m.EquipmentId)
            .OnDelete(DeleteBehavior.Restrict);

        // MaintenanceRecord to User relationship
        modelBuilder.Entity<MaintenanceRecord>()
            .HasOne(m => m.PerformedBy)
            .WithMany(u => u.PerformedMaintenances)
            .HasForeignKey(m => m.PerformedById)
            .OnDelete(DeleteBehavior.SetNull);

        // ShopWorker to Company relationship
        modelBuilder.Entity<ShopWorker>()
            .HasOne<Company>()
            .WithMany(c => c.ShopWorkers)
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict); // Prevent company deletion if workers exist

        // Assigned user relationships
        modelBuilder.Entity<Job>()
            .HasOne(j => j.AssignedUser)
            .WithMany()
            .HasForeignKey(j => j.AssignedUserId)
            .OnDelete(DeleteBehavior.NoAction);

        // MaintenanceRecord links to users in two ways. PerformedBy clears itself when its user is
        // deleted, but AssignedUser is NoAction, so an assigned user cannot be removed while a
        // record still holds the assignment. The recurrence-parent link below uses ClientSetNull:
        // the database takes no action, and EF Core nulls RecurrenceParentId only on child records
        // it is tracking. Deleting a parent that has untracked children therefore fails.
        modelBuilder.Entity<MaintenanceRecord>()
            .HasOne(m => m.AssignedUser)
            .WithMany()
            .HasForeignKey(m => m.AssignedUserId)
            .OnDelete(DeleteBehavior.NoAction);

        // MaintenanceRecord recurrence parent (self-referential)
        modelBuilder.Entity<MaintenanceRecord>()
            .HasOne(m => m.RecurrenceParent)
            .WithMany()
            .HasForeignKey(m => m.RecurrenceParentId)
            .OnDelete(DeleteBehavior.ClientSetNull);

        modelBuilder.Entity<Appointment>()
            .HasOne(a => a.AssignedUser)
            .WithMany()
            .HasForeignKey(a => a.AssignedUserId)
            .OnDelete(DeleteBehavior.NoAction);

        // CatalogCategory relationships
        modelBuilder.Entity<CatalogCategory>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // Categories form a tree through ParentCategoryId. With Restrict, a category that still
        // has subcategories cannot be hard-deleted, so a subtree has to be removed from the leaves
        // upward. SQL Server would not accept a cascading self-reference here in any case.
        modelBuilder.Entity<CatalogCategory>()
            .HasOne(c => c.ParentCategory)
            .WithMany(c => c.SubCategories)
            .HasForeignKey(c => c.ParentCategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        // CatalogItem relationships
        modelBuilder.Entity<CatalogItem>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // A category that still holds items cannot be hard-deleted either. Both its subcategories
        // and its items must be moved or removed first.
        modelBuilder.Entity<CatalogItem>()
            .HasOne(i => i.Category)
            .WithMany(c => c.Items)
            .HasForeignKey(i => i.CategoryId)
            .OnDelete(DeleteBehavior.Restrict);

        // CompanyId indexes
        modelBuilder.Entity<Customer>().HasIndex(c => c.CompanyId);
        // These single-column CompanyId indexes back the tenant filter on their tables. Where a
        // composite index also starts with CompanyId, as for Job, Quote and InventoryItem, a
        // lookup by CompanyId alone can use either index.
        modelBuilder.Entity<Job>().HasIndex(j => j.CompanyId);
        modelBuilder.Entity<Equipment>().HasIndex(e => e.CompanyId);
        modelBuilder.Entity<Quote>().HasIndex(q => q.CompanyId);
        modelBuilder.Entity<InventoryItem>().HasIndex(i => i.CompanyId);
        modelBuilder.Entity<Vendor>().HasIndex(s => s.CompanyId);
        modelBuilder.Entity<PricingTier>().HasIndex(p => p.CompanyId);
        modelBuilder.Entity<ShopWorker>().HasIndex(w => w.CompanyId);
        modelBuilder.Entity<CatalogCategory>().HasIndex(c => c.CompanyId);
        modelBuilder.Entity<CatalogCategory>().HasIndex(c => c.ParentCategoryId);
        modelBuilder.Entity<CatalogItem>().HasIndex(i => i.CompanyId);
        modelBuilder.Entity<CatalogItem>().HasIndex(i => i.CategoryId);

        // Customer email unique per company when present
        modelBuilder.Entity<Customer>()
            .HasIndex(c => new { c.CompanyId, c.Email })
            .IsUnique()
            .HasFilter("[Email] IS NOT NULL");
        modelBuilder.Entity<Customer>().HasIndex(c => c.CompanyName);

        // Unsubscribe token defaults to a dash-free GUID on the database side
        modelBuilder.Entity<Customer>()
            .Property(c => c.UnsubscribeToken)
            .HasDefaultValueSql("REPLACE(NEWID(),'-','')");
        // This index is unique across all companies, so a token taken from an unsubscribe link
        // finds exactly one customer without knowing the tenant. Both token sources give 32 hex
        // characters: the database default strips the dashes from NEWID(), and the save step uses
        // Guid format N. The default applies only when an insert leaves the column out, which the
        // save step avoids by filling the token first.
        modelBuilder.Entity<Customer>()
            .HasIndex(c => c.UnsubscribeToken)
            .IsUnique()
            .HasDatabaseName("IX_Customers_UnsubscribeToken");

        // Job numbers can repeat across companies but not within one company. Database indexes
        // ignore EF query filters, so a soft-deleted job keeps its number and a new job in that
        // company cannot reuse it.
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.JobNumber })
            .IsUnique()
            .HasDatabaseName("IX_Jobs_CompanyId_JobNumber");

        // Allows one cost row per role per company. Saving a second row for the same role in the
        // same company fails, so a change to a role's cost has to update the existing row.
        modelBuilder.Entity<ShopWorkerRoleCost>()
            .HasIndex(r => new { r.CompanyId, r.Role })
            .IsUnique()
            .HasDatabaseName("IX_ShopWorkerRoleCosts_CompanyId_Role");

        // When a new Job leaves ShopAccessCode at its CLR default, EF Core omits the column from
        // the INSERT. SQL Server then generates a fresh value, which EF Core reads back onto the
        // entity after the save.
        modelBuilder.Entity<Job>()
            .Property(j => j.ShopAccessCode)
            .HasDefaultValueSql("NEWID()");
        // The unique pair means an access code only has to be unique inside its company. A lookup
        // by code alone becomes exact once the company is fixed, which the tenant filter does on
        // queries.
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.ShopAccessCode })
            .IsUnique()
            .HasDatabaseName("IX_Jobs_CompanyId_ShopAccessCode");

        // Quotes follow the same per-company numbering rule as jobs, and soft-deleted quotes still
        // hold their numbers.
        modelBuilder.Entity<Quote>()
            .HasIndex(q => new { q.CompanyId, q.QuoteNumber })
            .IsUnique()
            .HasDatabaseName("IX_Quotes_CompanyId_QuoteNumber");

        // An SKU is unique within a company, and an inactive or soft-deleted item still holds its
        // SKU. That SKU cannot go on another item in the same company.
        modelBuilder.Entity<InventoryItem>()
            .HasIndex(i => new { i.CompanyId, i.SKU })
            .IsUnique()
            .HasDatabaseName("IX_InventoryItems_CompanyId_SKU");

        // Company codes are unique across the whole platform, and a soft-deleted company keeps its
        // code.
        modelBuilder.Entity<Company>()
            .HasIndex(c => c.CompanyCode)
            .IsUnique();

        // JobStatusLookup relationships and indexes
        modelBuilder.Entity<JobStatusLookup>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // A status row that any job uses cannot be hard-deleted. Retiring a status goes through
        // IsDeleted instead, which hides the row from queries but leaves existing jobs pointing at
        // it.
        modelBuilder.Entity<Job>()
            .HasOne(j => j.JobStatus)
            .WithMany(s => s.Jobs)
            .HasForeignKey(j => j.JobStatusId)
            .OnDelete(DeleteBehavior.Restrict);

        // Status codes are unique within one company, so each company can define its own row with
        // the same code as another company.
        modelBuilder.Entity<JobStatusLookup>()
            .HasIndex(s => new { s.CompanyId, s.StatusCode })
            .IsUnique();
        modelBuilder.Entity<JobStatusLookup>()
            .HasIndex(s => s.CompanyId);

        // JobPriorityLookup relationships and indexes
        modelBuilder.Entity<JobPriorityLookup>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<Job>()
            .HasOne(j => j.JobPriority)
            .WithMany(p => p.Jobs)
            .HasForeignKey(j => j.JobPriorityId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<JobPriorityLookup>()
            .HasIndex(p => new { p.CompanyId, p.PriorityCode })
            .IsUnique();
        modelBuilder.Entity<JobPriorityLookup>()
            .HasIndex(p => p.CompanyId);

        // QuoteStatusLookup relationships and indexes
        modelBuilder.Entity<QuoteStatusLookup>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<Quote>()
            .HasOne(q => q.QuoteStatus)
            .WithMany(s => s.Quotes)
            .HasForeignKey(q => q.QuoteStatusId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<QuoteStatusLookup>()
            .HasIndex(s => new { s.CompanyId, s.StatusCode })
            .IsUnique();
        modelBuilder.Entity<QuoteStatusLookup>()
            .HasIndex(s => s.CompanyId);

        // Composite tenant indexes
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.JobStatusId })
            .HasDatabaseName("IX_Jobs_CompanyId_JobStatusId");
        // Each of these composite indexes starts with CompanyId. Queries narrowed by the tenant
        // filter can seek straight to one company and then filter or sort on the second column,
        // such as a company's jobs by priority.
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.JobPriorityId })
            .HasDatabaseName("IX_Jobs_CompanyId_JobPriorityId");
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.CustomerId })
            .HasDatabaseName("IX_Jobs_CompanyId_CustomerId");
        // These columns differ from the single-column DueDate index declared in OnModelCreating,
        // so the two are separate indexes in the database.
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.DueDate })
            .HasDatabaseName("IX_Jobs_CompanyId_DueDate");
        modelBuilder.Entity<Job>()
            .HasIndex(j => new { j.CompanyId, j.ScheduledDate })
            .HasDatabaseName("IX_Jobs_CompanyId_ScheduledDate");

        modelBuilder.Entity<Quote>()
            .HasIndex(q => new { q.CompanyId, q.QuoteStatusId })
            .HasDatabaseName("IX_Quotes_CompanyId_QuoteStatusId");
        modelBuilder.Entity<Quote>()
            .HasIndex(q => new { q.CompanyId, q.ExpirationDate })
            .HasDatabaseName("IX_Quotes_CompanyId_ExpirationDate");
        // Uniqueness applies only to quotes that have a token. The explicit filter lets any number
        // of quotes carry no token, while each issued token stays bound to a single quote across
        // all companies.
        modelBuilder.Entity<Quote>()
            .HasIndex(q => q.ApprovalToken)
            .IsUnique()
            .HasFilter("[ApprovalToken] IS NOT NULL")
            .HasDatabaseName("IX_Quotes_ApprovalToken");

        // Carries both stock columns, so a low-stock check for one company can compare
        // QuantityOnHand with ReorderPoint inside the index without reading those values from the
        // table rows.
        modelBuilder.Entity<InventoryItem>()
            .HasIndex(i => new { i.CompanyId, i.QuantityOnHand, i.ReorderPoint })
            .HasDatabaseName("IX_InventoryItems_CompanyId_Quantity_Reorder");

        modelBuilder.Entity<MaintenanceRecord>()
            .HasIndex(m => new { m.CompanyId, m.Status })
            .HasDatabaseName("IX_MaintenanceRecords_CompanyId_Status");
        modelBuilder.Entity<MaintenanceRecord>()
            .HasIndex(m => new { m.CompanyId, m.ScheduledDate })
            .HasDatabaseName("IX_MaintenanceRecords_CompanyId_ScheduledDate");

        modelBuilder.Entity<Appointment>()
            .HasIndex(a => new { a.CompanyId, a.ScheduledStartTime })
            .HasDatabaseName("IX_Appointments_CompanyId_ScheduledStartTime");
        // Uses the same column list as the Appointment index declared in OnModelCreating. EF Core
        // returns the existing index for an identical unnamed column list, so both calls configure
        // one index and this call gives it a database name.
        modelBuilder.Entity<Appointment>()
            .HasIndex(a => new { a.CompanyId, a.AppointmentStatusId })
            .HasDatabaseName("IX_Appointments_CompanyId_AppointmentStatusId");

        modelBuilder.Entity<Equipment>()
            .HasIndex(e => new { e.CompanyId, e.Status })
            .HasDatabaseName("IX_Equipment_CompanyId_Status");

        // JobItemPrepService relationships
        modelBuilder.Entity<JobItemPrepService>()
            .HasOne(ps => ps.JobItem)
            .WithMany(ji => ji.PrepServices)
            .HasForeignKey(ps => ps.JobItemId)
            .OnDelete(DeleteBehavior.Cascade);

        // Mirrors the quote-side prep service links. Deleting a job item cascades to its
        // prep-service rows, but a prep service in use by any job item cannot be hard-deleted.
        modelBuilder.Entity<JobItemPrepService>()
            .HasOne(ps => ps.PrepService)
            .WithMany()
            .HasForeignKey(ps => ps.PrepServiceId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<JobItemPrepService>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(ps => ps.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // JobItem to CatalogItem relationship (standard item applied to this job item)
        modelBuilder.Entity<JobItem>()
            .HasOne(ji => ji.CatalogItem)
            .WithMany()
            .HasForeignKey(ji => ji.CatalogItemId)
            .OnDelete(DeleteBehavior.SetNull);

        // Performance indexes for related entities
        modelBuilder.Entity<JobItem>()
            .HasIndex(ji => new { ji.JobId, ji.IsDeleted })
            .HasDatabaseName("IX_JobItems_JobId_IsDeleted");

        // Matches how one job's photos are listed: equality on JobId and IsDeleted, then
        // DisplayOrder already in sorted order within the index, so no separate sort step is
        // needed.
        modelBuilder.Entity<JobPhoto>()
            .HasIndex(jp => new { jp.JobId, jp.IsDeleted, jp.DisplayOrder })
            .HasDatabaseName("IX_JobPhotos_JobId_IsDeleted_DisplayOrder");

        modelBuilder.Entity<JobItem>()
            .HasIndex(ji => ji.JobId)
            .HasDatabaseName("IX_JobItems_JobId");
        modelBuilder.Entity<QuoteItem>()
            .HasIndex(qi => qi.QuoteId)
            .HasDatabaseName("IX_QuoteItems_QuoteId");
        modelBuilder.Entity<QuoteItemCoat>()
            .HasIndex(qic => qic.QuoteItemId)
            .HasDatabaseName("IX_QuoteItemCoats_QuoteItemId");
        modelBuilder.Entity<QuoteItemCoat>()
            .HasIndex(qic => qic.InventoryItemId)
            .HasDatabaseName("IX_QuoteItemCoats_InventoryItemId");
        modelBuilder.Entity<QuoteItemCoat>()
            .HasIndex(qic => qic.CompanyId)
            .HasDatabaseName("IX_QuoteItemCoats_CompanyId");

        modelBuilder.Entity<JobItemPrepService>()
            .HasIndex(ps => ps.JobItemId)
            .HasDatabaseName("IX_JobItemPrepServices_JobItemId");
        modelBuilder.Entity<JobItemPrepService>()
            .HasIndex(ps => ps.PrepServiceId)
            .HasDatabaseName("IX_JobItemPrepServices_PrepServiceId");
        modelBuilder.Entity<JobItemPrepService>()
            .HasIndex(ps => ps.CompanyId)
            .HasDatabaseName("IX_JobItemPrepServices_CompanyId");

        modelBuilder.Entity<QuoteItemPrepService>()
            .HasIndex(qips => qips.QuoteItemId)
            .HasDatabaseName("IX_QuoteItemPrepServices_QuoteItemId");
        modelBuilder.Entity<QuoteItemPrepService>()
            .HasIndex(qips => qips.PrepServiceId)
            .HasDatabaseName("IX_QuoteItemPrepServices_PrepServiceId");
        modelBuilder.Entity<QuoteItemPrepService>()
            .HasIndex(qips => qips.CompanyId)
            .HasDatabaseName("IX_QuoteItemPrepServices_CompanyId");

        // Lets one job's notes be read in creation order directly from the index.
        modelBuilder.Entity<JobNote>()
            .HasIndex(jn => new { jn.JobId, jn.CreatedAt })
            .HasDatabaseName("IX_JobNotes_JobId_CreatedAt");

        modelBuilder.Entity<CustomerNote>()
            .HasIndex(cn => new { cn.CustomerId, cn.CreatedAt })
            .HasDatabaseName("IX_CustomerNotes_CustomerId_CreatedAt");

        // InventoryCategoryLookup to Company relationship
        modelBuilder.Entity<InventoryCategoryLookup>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(e => e.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<InventoryCategoryLookup>()
            .HasIndex(c => new { c.CompanyId, c.CategoryCode })
            .IsUnique();
        modelBuilder.Entity<InventoryCategoryLookup>()
            .HasIndex(c => c.CompanyId);

        // JobStatusHistory FromStatus / ToStatus — Restrict prevents multiple cascade paths reaching
        // JobStatusLookups (SQL Server doesn't allow multiple cascade paths to the same table).
        modelBuilder.Entity<JobStatusHistory>()
            .HasOne(h => h.FromStatus)
            .WithMany(s => s.FromStatusHistory)
            .HasForeignKey(h => h.FromStatusId)
            .OnDelete(DeleteBehavior.Restrict);

        // Both FromStatus and ToStatus point at lookup rows, so a status cannot be hard-deleted
        // while any history row references it in either role.
        modelBuilder.Entity<JobStatusHistory>()
            .HasOne(h => h.ToStatus)
            .WithMany(s => s.ToStatusHistory)
            .HasForeignKey(h => h.ToStatusId)
            .OnDelete(DeleteBehavior.Restrict);

        // NotificationLog to Customer relationship
        modelBuilder.Entity<NotificationLog>()
            .HasOne(n => n.Customer)
            .WithMany(c => c.NotificationLogs)
            .HasForeignKey(n => n.CustomerId)
            .OnDelete(DeleteBehavior.SetNull);

        // NotificationLog to Job relationship
        modelBuilder.Entity<NotificationLog>()
            .HasOne(n => n.Job)
            .WithMany()
            .HasForeignKey(n => n.JobId)
            .OnDelete(DeleteBehavior.SetNull);

        // NotificationLog to Quote relationship
        modelBuilder.Entity<NotificationLog>()
            .HasOne(n => n.Quote)
            .WithMany()
            .HasForeignKey(n => n.QuoteId)
            .OnDelete(DeleteBehavior.SetNull);

        // NotificationLog to Invoice relationship
        modelBuilder.Entity<NotificationLog>()
            .HasOne(n => n.Invoice)
            .WithMany()
            .HasForeignKey(n => n.InvoiceId)
            .OnDelete(DeleteBehavior.SetNull);

        // Invoice to Job relationship - One to One (job can have at most one invoice).
        // Optional. The unique index prevents two invoices on the same job.
        modelBuilder.Entity<Invoice>()
            .HasOne(i => i.Job)
            .WithOne(j => j.Invoice)
            .HasForeignKey<Invoice>(i => i.JobId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);

        // The one-to-one mapping above also gives JobId its own unique index by convention, so a
        // job can carry at most one invoice. JobId is optional, so EF Core's SQL Server
        // conventions filter this unique index to rows where JobId is not null. Any number of
        // invoices without a job can therefore coexist in a company.
        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.JobId })
            .IsUnique()
            .HasDatabaseName("IX_Invoices_CompanyId_JobId");

        // Invoice to Customer relationship
        modelBuilder.Entity<Invoice>()
            .HasOne(i => i.Customer)
            .WithMany(c => c.Invoices)
            .HasForeignKey(i => i.CustomerId)
            .OnDelete(DeleteBehavior.Restrict);

        // Invoice to ApplicationUser (PreparedBy) relationship
        modelBuilder.Entity<Invoice>()
            .HasOne(i => i.PreparedBy)
            .WithMany()
            .HasForeignKey(i => i.PreparedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Invoice to Company relationship
        modelBuilder.Entity<Invoice>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(i => i.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // InvoiceItem to Invoice relationship
        modelBuilder.Entity<InvoiceItem>()
            .HasOne(ii => ii.Invoice)
            .WithMany(i => i.InvoiceItems)
            .HasForeignKey(ii => ii.InvoiceId)
            .OnDelete(DeleteBehavior.Cascade);

        // InvoiceItem back-reference to the source JobItem; nulled when the JobItem is deleted.
        modelBuilder.Entity<InvoiceItem>()
            .HasOne(ii => ii.SourceJobItem)
            .WithMany()
            .HasForeignKey(ii => ii.SourceJobItemId)
            .OnDelete(DeleteBehavior.SetNull);

        // InvoiceItem to Company relationship
        modelBuilder.Entity<InvoiceItem>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(ii => ii.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // Payment to Invoice relationship
        modelBuilder.Entity<Payment>()
            .HasOne(p => p.Invoice)
            .WithMany(i => i.Payments)
            .HasForeignKey(p => p.InvoiceId)
            .OnDelete(DeleteBehavior.Restrict);

        // Payment to RecordedBy (ApplicationUser) relationship
        modelBuilder.Entity<Payment>()
            .HasOne(p => p.RecordedBy)
            .WithMany()
            .HasForeignKey(p => p.RecordedById)
            .OnDelete(DeleteBehavior.SetNull);

        // Payment to Company relationship
        modelBuilder.Entity<Payment>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(p => p.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        // Financial indexes
        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.InvoiceNumber })
            .IsUnique()
            .HasDatabaseName("IX_Invoices_CompanyId_InvoiceNumber");

        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.Status })
            .HasDatabaseName("IX_Invoices_CompanyId_Status");

        // This index is not unique, so two invoices in one company can share an external
        // reference, and a lookup by that reference can return several rows.
        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.ExternalReference })
            .HasDatabaseName("IX_Invoices_CompanyId_ExternalReference");

        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.DueDate })
            .HasDatabaseName("IX_Invoices_CompanyId_DueDate");

        modelBuilder.Entity<Invoice>()
            .HasIndex(i => new { i.CompanyId, i.CustomerId })
            .HasDatabaseName("IX_Invoices_CompanyId_CustomerId");

        modelBuilder.Entity<InvoiceItem>()
            .HasIndex(ii => ii.InvoiceId)
            .HasDatabaseName("IX_InvoiceItems_InvoiceId");

        modelBuilder.Entity<Payment>()
            .HasIndex(p => p.InvoiceId)
            .HasDatabaseName("IX_Payments_InvoiceId");

        modelBuilder.Entity<Payment>()
            .HasIndex(p => new { p.CompanyId, p.PaymentDate })
            .HasDatabaseName("IX_Payments_CompanyId_PaymentDate");

        // NotificationLog company relationship and indexes
        modelBuilder.Entity<NotificationLog>()
            .HasOne<Company>()
            .WithMany()
            .HasForeignKey(n => n.CompanyId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<NotificationLog>()
            .HasIndex(n => new { n.CompanyId, n.SentAt })
            .HasDatabaseName("IX_NotificationLogs_CompanyId_SentAt");

        modelBuilder.Entity<NotificationLog>()
            .HasIndex(n => new { n.CompanyId, n.Status })
            .HasDatabaseName("IX_NotificationLogs_CompanyId_Status");

        // NotificationTemplate to Company relationship and unique index
        // Cascade delete templates when company is deleted - templates are company-specific
        modelBuilder.Entity<NotificationTemplate>()
            .HasOne(t => t.Company)
            .WithMany()
            .HasForeignKey(t => t.CompanyId)
            .OnDelete(DeleteBehavior.Cascade);

        // Unique index for company + type + channel (one template per type/channel per company)
        modelBuilder.Entity<NotificationTemplate>()
            .HasIndex(t => new { t.CompanyId, t.NotificationType, t.Channel })
            .IsUnique()
            .HasDatabaseName("IX_NotificationTemplates_Company_Type_Channel");

        // OvenBatch to Equipment relationship
        modelBuilder.Entity<OvenBatch>()
            .HasOne(b => b.Equipment)
            .WithMany(e => e.OvenBatches)
            .HasForeignKey(b => b.EquipmentId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);

        // OvenCost and Equipment are both optional on a batch but are still Restrict. An oven cost
        // or equipment row that any batch references cannot be hard-deleted, even though the batch
        // could exist without it.
        modelBuilder.Entity<OvenBatch>()
            .HasOne(b => b.OvenCost)
            .WithMany()
            .HasForeignKey(b => b.OvenCostId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);

        // OvenBatchItem to OvenBatch relationship
        modelBuilder.Entity<OvenBatchItem>()
            .HasOne(i => i.Batch)
            .WithMany(b => b.Items)
            .HasForeignKey(i => i.OvenBatchId)
            .OnDelete(DeleteBehavior.Cascade);

        // OvenBatchItem to Job relationship
        modelBuilder.Entity<OvenBatchItem>()
            .HasOne(i => i.Job)
            .WithMany()
            .HasForeignKey(i => i.JobId)
            .OnDelete(DeleteBehavior.NoAction);

        // OvenBatchItem to JobItem relationship
        modelBuilder.Entity<OvenBatchItem>()
            .HasOne(i => i.JobItem)
            .WithMany()
            .HasForeignKey(i => i.JobItemId)
            .OnDelete(DeleteBehavior.NoAction);

        // OvenBatchItem to JobItemCoat relationship
        modelBuilder.Entity<OvenBatchItem>()
            .HasOne(i => i.JobItemCoat)
            .WithMany()
            .HasForeignKey(i => i.JobItemCoatId)
            .OnDelete(DeleteBehavior.NoAction);

        // PurchaseOrder to Vendor relationship
        modelBuilder.Entity<PurchaseOrder>()
            .HasOne(po => po.Vendor)
            .WithMany()
            .HasForeignKey(po => po.VendorId)
            .OnDelete(DeleteBehavior.Restrict);

        // PurchaseOrder to Bill relationship (optional, SetNull on delete)
        modelBuilder.Entity<PurchaseOrder>()
            .HasOne(po => po.Bill)
            .WithMany()
            .HasForeignKey(po => po.BillId)
            .OnDelete(DeleteBehavior.SetNull);

        // PurchaseOrderItem to PurchaseOrder (cascade delete)
        modelBuilder.Entity<PurchaseOrderItem>()
            .HasOne(poi => poi.PurchaseOrder)
            .WithMany(po => po.Items)
            .HasForeignKey(poi => poi.PurchaseOrderId)
            .OnDelete(DeleteBehavior.Cascade);

        // PurchaseOrderItem to InventoryItem (optional, SetNull on delete)
        modelBuilder.Entity<PurchaseOrderItem>()
            .HasOne(poi => poi.InventoryItem)
            .WithMany()
            .HasForeignKey(poi => poi.InventoryItemId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.SetNull);

        // InventoryTransaction to PurchaseOrder (optional)
        modelBuilder.Entity<InventoryTransaction>()
            .HasOne(t => t.PurchaseOrder)
            .WithMany()
            .HasForeignKey(t => t.PurchaseOrderId)
            .OnDelete(DeleteBehavior.NoAction);

        // ReworkRecord to Job (original) relationship
        modelBuilder.Entity<ReworkRecord>()
            .HasOne(r => r.Job)
            .WithMany(j => j.ReworkRecords)
            .HasForeignKey(r => r.JobId)
            .OnDelete(DeleteBehavior.Restrict);

        // ReworkRecord to JobItem (optional)
        modelBuilder.Entity<ReworkRecord>()
            .HasOne(r => r.JobItem)
            .WithMany()
            .HasForeignKey(r => r.JobItemId)
            .OnDelete(DeleteBehavior.NoAction);

        // ReworkRecord to ReworkJob (optional, set after job is created)
        modelBuilder.Entity<ReworkRecord>()
            .HasOne(r => r.ReworkJob)
            .WithMany()
            .HasForeignKey(r => r.ReworkJobId)
            .OnDelete(DeleteBehavior.NoAction);

        // Job to original Job (self-referential FK for rework lineage)
        modelBuilder.Entity<Job>()
            .HasOne(j => j.OriginalJob)
            .WithMany()
            .HasForeignKey(j => j.OriginalJobId)
            .OnDelete(DeleteBehavior.NoAction);

        // Refund to Invoice relationship
        modelBuilder.Entity<Refund>()
            .HasOne(r => r.Invoice)
            .WithMany(i => i.Refunds)
            .HasForeignKey(r => r.InvoiceId)
            .OnDelete(DeleteBehavior.Restrict);

        // Refund to Payment relationship (optional)
        modelBuilder.Entity<Refund>()
            .HasOne(r => r.Payment)
            .WithMany()
            .HasForeignKey(r => r.PaymentId)
            .OnDelete(DeleteBehavior.NoAction);

        // CreditMemo to Customer relationship
        modelBuilder.Entity<CreditMemo>()
            .HasOne(c => c.Customer)
            .WithMany()
            .HasForeignKey(c => c.CustomerId)
            .OnDelete(DeleteBehavior.Restrict);

        // CreditMemo optional FK to the originating invoice
        modelBuilder.Entity<CreditMemo>()
            .HasOne(c => c.OriginalInvoice)
            .WithMany()
            .HasForeignKey(c => c.OriginalInvoiceId)
            .OnDelete(DeleteBehavior.NoAction);

        // CreditMemo optional FK to the ReworkRecord that triggered it
        modelBuilder.Entity<CreditMemo>()
            .HasOne(c => c.ReworkRecord)
            .WithMany()
            .HasForeignKey(c => c.ReworkRecordId)
            .OnDelete(DeleteBehavior.NoAction);

        // CreditMemoApplication: Restrict so that attempting to hard-delete a memo with applications fails loudly.
        modelBuilder.Entity<CreditMemoApplication>()
            .HasOne(a => a.CreditMemo)
            .WithMany(c => c.Applications)
            .HasForeignKey(a => a.CreditMemoId)
            .OnDelete(DeleteBehavior.Restrict);

        // An application row links one memo to one invoice. With both sides Restrict, neither the
        // memo nor the invoice can be hard-deleted while an application still links them.
        modelBuilder.Entity<CreditMemoApplication>()
            .HasOne(a => a.Invoice)
            .WithMany(i => i.CreditApplications)
            .HasForeignKey(a => a.InvoiceId)
            .OnDelete(DeleteBehavior.Restrict);

        // Uses the same column list as the CreditMemo index declared in OnModelCreating, so EF
        // Core treats both calls as one unique index: unfiltered there through HasFilter(null),
        // and named here. Being unfiltered, and because indexes ignore query filters, every row
        // counts toward uniqueness. A number used by a soft-deleted memo cannot be reused in the
        // same company.
        modelBuilder.Entity<CreditMemo>()
            .HasIndex(c => new { c.CompanyId, c.MemoNumber })
            .IsUnique()
            .HasDatabaseName("IX_CreditMemos_CompanyId_MemoNumber");
    }

    /// <summary>
    /// Seed initial data for pricing tiers.
    /// </summary>
    private void SeedInitialData(ModelBuilder modelBuilder)
    {
        // Seed default pricing tiers. CreatedAt is fixed, the values the last migration wrote, so
        // the model is the same on every build and a new migration does not rewrite these rows.
        modelBuilder.Entity<PricingTier>().HasData(
            new PricingTier
            {
                Id = 1,
                TierName = "Standard",
                Description = "Standard pricing for regular customers",
                DiscountPercent = 0,
                IsActive = true,
                CreatedAt = new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3161)
            },
            new PricingTier
            {
                Id = 2,
                TierName = "Preferred",
                Description = "5% discount for preferred customers",
                DiscountPercent = 5,
                IsActive = true,
                CreatedAt = new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3167)
            },
            new PricingTier
            {
                Id = 3,
                TierName = "Premium",
                Description = "10% discount for premium customers",
                DiscountPercent = 10,
                IsActive = true,
                CreatedAt = new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3169)
            }
        );
    }

    /// <summary>
    /// Stamps audit and tenant fields in memory, so the values reach the database in the same
    /// INSERT or UPDATE. Only this overload does the stamping: SaveChanges and
    /// SaveChangesAsync(bool, CancellationToken) are not overridden here and save without it.
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // Has to run before the base call, because EF Core builds its SQL commands from the entity
        // values at the moment base.SaveChangesAsync starts.
        UpdateTimestampsAndTenancy();
        return base.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Reads the tenant id and user name once, then walks the Added and Modified entries whose
    /// entity derives from BaseEntity. Added rows get a creation time and user, a company id when
    /// none was set, and, for customers, an unsubscribe token. Modified rows get an update time and
    /// user. Deleted and unchanged entries, and entities outside BaseEntity, are left alone.
    /// </summary>
    private void UpdateTimestampsAndTenancy()
    {
        // The tenant here comes from ITenantContext through the service provider, not from the
        // request claims the query filters read, so reads and writes resolve the company along
        // separate paths. GetService returns null when ITenantContext is not registered, and the
        // as-cast then leaves tenantContext null.
        var tenantContext = _serviceProvider?.GetService(typeof(ITenantContext)) as ITenantContext;
        // Null when there is no tenant context or it reports no company. In that case new rows
        // keep whatever CompanyId they were given.
        var currentCompanyId = tenantContext?.GetCurrentCompanyId();
        // The identity name, or null outside a request or for a caller without a name. It is
        // written unchanged to CreatedBy and UpdatedBy.
        var currentUser = _httpContextAccessor?.HttpContext?.User?.Identity?.Name;

        // Entries() runs change detection first, so an entity edited since it was loaded is
        // already Modified here and receives UpdatedAt. A soft delete that sets IsDeleted arrives
        // as Modified and is stamped like any other update.
        var entries = ChangeTracker.Entries()
            .Where(e => e.Entity is BaseEntity && (e.State == EntityState.Added || e.State == EntityState.Modified));

        foreach (var entry in entries)
        {
            var entity = (BaseEntity)entry.Entity;

            if (entry.State == EntityState.Added)
            {
                // Overwrites any CreatedAt the caller set, so creation times always come from the
                // server clock in UTC. Seed rows and rows inserted by raw SQL do not pass through
                // here.
                entity.CreatedAt = DateTime.UtcNow;
                entity.CreatedBy = currentUser;

                // A CompanyId of 0 counts as unset. A new row with CompanyId 0 and tenant id 5 is
                // saved with 5, while a row already given 9 keeps 9 even when the tenant is 5, so
                // a company set explicitly is never replaced.
                if (currentCompanyId.HasValue && entity.CompanyId == 0)
                {
                    entity.CompanyId = currentCompanyId.Value;
                }

                // Unsubscribe token: generate once at create, hex without dashes.
                if (entity is Customer customer && string.IsNullOrEmpty(customer.UnsubscribeToken))
                {
                    // Format N gives 32 lowercase hex digits without dashes. A token is generated
                    // only when the caller left it null or empty, so a supplied token is kept as
                    // it is.
                    customer.UnsubscribeToken = Guid.NewGuid().ToString("N");
                }
            }
            else if (entry.State == EntityState.Modified)
            {
                // CreatedAt and CreatedBy are not touched on update, so the original creation
                // stamp survives every later save. UpdatedAt keeps its default value until the
                // first modification.
                entity.UpdatedAt = DateTime.UtcNow;
                entity.UpdatedBy = currentUser;
            }
        }
    }
}
