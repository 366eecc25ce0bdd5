using System;
using System.Threading.Tasks;
using PowderCoating.Core.Entities;

namespace PowderCoating.Core.Interfaces
{
    /// <summary>
    /// Unit of Work pattern for managing repository access and transactions
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        // Multi-Tenant Management
        IRepository<Company> Companies { get; }
        /// <summary>
        /// CompanyOperatingCosts and CompanyPreferences also repeat their entity type names, so the
        /// same name resolution rule applies to them.
        /// </summary>
        IRepository<CompanyOperatingCosts> CompanyOperatingCosts { get; }
        IRepository<CompanyPreferences> CompanyPreferences { get; }
        IRepository<AiItemPrediction> AiItemPredictions { get; }
        IRepository<PowderUsageLog> PowderUsageLogs { get; }
        /// <summary>
        /// Every repository here is reached through this one unit of work, so writes made through
        /// several of them are meant to be persisted together by a single SaveChangesAsync or
        /// CompleteAsync call. Inside ExecuteInTransactionAsync they commit or roll back as one.
        /// </summary>
        IRepository<Customer> Customers { get; }
        IRepository<Job> Jobs { get; }
        IRepository<JobDailyPriority> JobDailyPriorities { get; }
        /// <summary>
        /// Job items, their coats and change history each have their own repository. Writing a job
        /// together with its children therefore takes several repository calls, which should share
        /// one transaction so a failure leaves no partial job.
        /// </summary>
        IRepository<JobItem> JobItems { get; }
        IRepository<JobItemCoat> JobItemCoats { get; }
        IRepository<JobChangeHistory> JobChangeHistories { get; }
        IRepository<Quote> Quotes { get; }
        IRepository<QuotePhoto> QuotePhotos { get; }
        /// <summary>
        /// Quote items, coats and prep services follow the same parent and child layout as jobs,
        /// and the same advice about one transaction applies.
        /// </summary>
        IRepository<QuoteItem> QuoteItems { get; }
        IRepository<QuoteItemCoat> QuoteItemCoats { get; }
        IRepository<QuoteItemPrepService> QuoteItemPrepServices { get; }
        IRepository<QuoteChangeHistory> QuoteChangeHistories { get; }
        IRepository<InventoryItem> InventoryItems { get; }
        IRepository<InventoryTransaction> InventoryTransactions { get; }
        /// <summary>
        /// The property has the same name as its entity type. C# allows this, but inside an
        /// implementing class a bare Equipment may resolve to the property rather than the type.
        /// Qualify the type with its namespace where that is ambiguous.
        /// </summary>
        IRepository<Equipment> Equipment { get; }
        IRepository<OvenCost> OvenCosts { get; }
        IRepository<MaintenanceRecord> MaintenanceRecords { get; }
        IRepository<Vendor> Vendors { get; }
        IRepository<JobPhoto> JobPhotos { get; }
        IRepository<JobNote> JobNotes { get; }
        IRepository<CustomerNote> CustomerNotes { get; }
        /// <summary>
        /// This also shares its name with its entity type, and is singular unlike its neighbours.
        /// Renaming it to match the others changes the interface, and every caller and
        /// implementation must change with it.
        /// </summary>
        IRepository<JobStatusHistory> JobStatusHistory { get; }
        IRepository<PricingTier> PricingTiers { get; }
        /// <summary>
        /// The lookup repositories hold the status, priority, category and appointment values that
        /// other entities refer to. Removing a lookup row that jobs, quotes, inventory or
        /// appointments still point at can break those records.
        /// </summary>
        IRepository<JobStatusLookup> JobStatusLookups { get; }
        IRepository<JobPriorityLookup> JobPriorityLookups { get; }
        IRepository<QuoteStatusLookup> QuoteStatusLookups { get; }
        IRepository<InventoryCategoryLookup> InventoryCategoryLookups { get; }
        IRepository<AppointmentStatusLookup> AppointmentStatusLookups { get; }
        IRepository<AppointmentTypeLookup> AppointmentTypeLookups { get; }
        IRepository<PrepService> PrepServices { get; }
        IRepository<ShopWorker> ShopWorkers { get; }
        IRepository<ShopWorkerRoleCost> ShopWorkerRoleCosts { get; }
        IRepository<ReworkRecord> ReworkRecords { get; }
        IRepository<Refund> Refunds { get; }
        IRepository<CreditMemo> CreditMemos { get; }
        IRepository<CreditMemoApplication> CreditMemoApplications { get; }
        IRepository<JobTimeEntry> JobTimeEntries { get; }
        IRepository<Appointment> Appointments { get; }
        IRepository<CatalogCategory> CatalogCategories { get; }
        IRepository<CatalogItem> CatalogItems { get; }
        IRepository<OvenBatch> OvenBatches { get; }
        IRepository<OvenBatchItem> OvenBatchItems { get; }
        /// <summary>
        /// Invoices, payments, deposits, refunds and credit memo applications affect each other's
        /// balances. Writes that touch more than one of them belong in a single
        /// ExecuteInTransactionAsync call.
        /// </summary>
        IRepository<Invoice> Invoices { get; }
        IRepository<InvoiceItem> InvoiceItems { get; }
        IRepository<Payment> Payments { get; }
        IRepository<Deposit> Deposits { get; }
        IRepository<PurchaseOrder> PurchaseOrders { get; }
        IRepository<PurchaseOrderItem> PurchaseOrderItems { get; }
        IRepository<Account> Accounts { get; }
        IRepository<Bill> Bills { get; }
        IRepository<BillLineItem> BillLineItems { get; }
        IRepository<BillPayment> BillPayments { get; }
        IRepository<Expense> Expenses { get; }
        IRepository<NotificationLog> NotificationLogs { get; }
        IRepository<NotificationTemplate> NotificationTemplates { get; }
        IRepository<SubscriptionPlanConfig> SubscriptionPlanConfigs { get; }
        IRepository<JobTemplate> JobTemplates { get; }
        IRepository<JobTemplateItem> JobTemplateItems { get; }
        IRepository<JobTemplateItemCoat> JobTemplateItemCoats { get; }
        IRepository<JobTemplateItemPrepService> JobTemplateItemPrepServices { get; }
        IRepository<BugReport> BugReports { get; }
        IRepository<ManufacturerLookupPattern> ManufacturerLookupPatterns { get; }
        IRepository<GiftCertificate> GiftCertificates { get; }
        IRepository<GiftCertificateRedemption> GiftCertificateRedemptions { get; }


        /// <summary>
        /// Save all pending changes
        /// </summary>
        Task<int> SaveChangesAsync();

        // ------------------------------------------------------------------
        // Services-facing transaction surface. These are the methods services
        // should use to wrap composite business writes in a unit of work +
        // transaction:
        //
        //     await unitOfWork.ExecuteInTransactionAsync(async () =>
        //     {
        //         // multiple repo writes + SaveChangesAsync, all atomic
        //     });
        // ------------------------------------------------------------------

        /// <summary>
        /// Save all pending changes and return the number of rows affected.
        /// </summary>
        Task<int> CompleteAsync();

        /// <summary>
        /// Runs the given operation inside a database transaction. If the
        /// operation throws, the transaction is rolled back and the original
        /// exception is rethrown.
        /// </summary>
        Task ExecuteInTransactionAsync(Func<Task> operation);

        /// <summary>
        /// Generic variant: runs the given operation inside a database
        /// transaction and returns its result. Useful for writes that need
        /// to return a generated entity (e.g. AddAsync then read Id).
        /// </summary>
        Task<T> ExecuteInTransactionAsync<T>(Func<Task<T>> operation);

        /// <summary>
        /// Clears the change tracker between logical units of work. Useful
        /// when a long-lived UnitOfWork (e.g. BackgroundService scope) needs
        /// to drop tracked entities between iterations to avoid identity-map
        /// mismatches.
        /// </summary>
        void ClearChangeTracker();

        // ------------------------------------------------------------------
        // Legacy transaction surface for callers that call
        // Begin/Commit/Rollback directly.
        // New code should prefer ExecuteInTransactionAsync above.
        // ------------------------------------------------------------------

        /// <summary>
        /// Begin a database transaction.
        /// </summary>
        Task BeginTransactionAsync();

        /// <summary>
        /// Commit the current transaction.
        /// </summary>
        Task CommitTransactionAsync();

        /// <summary>
        /// Rollback the current transaction.
        /// </summary>
        Task RollbackTransactionAsync();
    }
}
