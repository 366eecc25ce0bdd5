/*
 * Exposes one repository per entity type, all sharing a single ApplicationDbContext, and controls
 * when their pending changes are written to the database. Each repository is created lazily on
 * first access and cached, so every caller of the same UnitOfWork instance works against the same
 * change tracker. Changes made through any repository stay in memory until SaveChangesAsync,
 * CompleteAsync, a transaction helper or CommitTransactionAsync writes them. Two transaction
 * styles are offered: the ExecuteInTransactionAsync helpers wrap begin, save, commit and rollback
 * inside EF Core's execution strategy. The manual BeginTransactionAsync, CommitTransactionAsync
 * and RollbackTransactionAsync calls keep the open transaction in a field between calls.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Repositories
{
    /// <summary>
    /// Implements IUnitOfWork. Because all repositories share one context, one SaveChangesAsync
    /// writes every entity added, changed or removed through any of them as a single batch.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Shared by every repository created below and owned by this instance: Dispose disposes
        /// it, so callers must not use the context after disposing the unit of work.
        /// </summary>
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Holds the transaction opened by BeginTransactionAsync until CommitTransactionAsync or
        /// RollbackTransactionAsync disposes it and resets it to null. Null means no manual
        /// transaction is open. The ExecuteInTransactionAsync helpers never touch it.
        /// </summary>
        private IDbContextTransaction? _transaction;

        /// <summary>
        /// Each of these cache fields stays null until its property is first read. From then on it
        /// holds the single Repository instance that property returns for the life of this unit of
        /// work.
        /// </summary>
        private IRepository<Company>? _companies;
        private IRepository<CompanyOperatingCosts>? _companyOperatingCosts;
        private IRepository<CompanyPreferences>? _companyPreferences;
        private IRepository<AiItemPrediction>? _aiItemPredictions;
        private IRepository<PowderUsageLog>? _powderUsageLogs;
        private IRepository<Customer>? _customers;
        private IRepository<Job>? _jobs;
        private IRepository<JobDailyPriority>? _jobDailyPriorities;
        private IRepository<JobItem>? _jobItems;
        private IRepository<JobItemCoat>? _jobItemCoats;
        private IRepository<JobChangeHistory>? _jobChangeHistories;
        private IRepository<Quote>? _quotes;
        private IRepository<QuotePhoto>? _quotePhotos;
        private IRepository<QuoteItem>? _quoteItems;
        private IRepository<QuoteItemCoat>? _quoteItemCoats;
        private IRepository<QuoteItemPrepService>? _quoteItemPrepServices;
        private IRepository<QuoteChangeHistory>? _quoteChangeHistories;
        private IRepository<InventoryItem>? _inventoryItems;
        private IRepository<InventoryTransaction>? _inventoryTransactions;
        private IRepository<Equipment>? _equipment;
        private IRepository<OvenCost>? _ovenCosts;
        private IRepository<MaintenanceRecord>? _maintenanceRecords;
        private IRepository<Vendor>? _vendors;
        private IRepository<JobPhoto>? _jobPhotos;
        private IRepository<JobNote>? _jobNotes;
        private IRepository<CustomerNote>? _customerNotes;
        private IRepository<JobStatusHistory>? _jobStatusHistory;
        private IRepository<PricingTier>? _pricingTiers;
        private IRepository<JobStatusLookup>? _jobStatusLookups;
        private IRepository<JobPriorityLookup>? _jobPriorityLookups;
        private IRepository<QuoteStatusLookup>? _quoteStatusLookups;
        private IRepository<InventoryCategoryLookup>? _inventoryCategoryLookups;
        private IRepository<AppointmentStatusLookup>? _appointmentStatusLookups;
        private IRepository<AppointmentTypeLookup>? _appointmentTypeLookups;
        private IRepository<PrepService>? _prepServices;
        private IRepository<ShopWorker>? _shopWorkers;
        private IRepository<Appointment>? _appointments;
        private IRepository<CatalogCategory>? _catalogCategories;
        private IRepository<CatalogItem>? _catalogItems;
        private IRepository<NotificationLog>? _notificationLogs;
        private IRepository<NotificationTemplate>? _notificationTemplates;
        private IRepository<SubscriptionPlanConfig>? _subscriptionPlanConfigs;
        private IRepository<JobTemplate>? _jobTemplates;
        private IRepository<JobTemplateItem>? _jobTemplateItems;
        private IRepository<JobTemplateItemCoat>? _jobTemplateItemCoats;
        private IRepository<JobTemplateItemPrepService>? _jobTemplateItemPrepServices;
        private IRepository<BugReport>? _bugReports;
        private IRepository<ManufacturerLookupPattern>? _manufacturerLookupPatterns;
        private IRepository<GiftCertificate>? _giftCertificates;
        private IRepository<GiftCertificateRedemption>? _giftCertificateRedemptions;
        private IRepository<PurchaseOrder>? _purchaseOrders;
        private IRepository<PurchaseOrderItem>? _purchaseOrderItems;
        private IRepository<OvenBatch>? _ovenBatches;
        private IRepository<OvenBatchItem>? _ovenBatchItems;
        private IRepository<Invoice>? _invoices;
        private IRepository<InvoiceItem>? _invoiceItems;
        private IRepository<Payment>? _payments;
        private IRepository<Deposit>? _deposits;
        private IRepository<Account>? _accounts;
        private IRepository<Bill>? _bills;
        private IRepository<BillLineItem>? _billLineItems;
        private IRepository<BillPayment>? _billPayments;
        private IRepository<Expense>? _expenses;
        private IRepository<ShopWorkerRoleCost>? _shopWorkerRoleCosts;
        private IRepository<ReworkRecord>? _reworkRecords;
        private IRepository<Refund>? _refunds;
        private IRepository<CreditMemo>? _creditMemos;
        private IRepository<CreditMemoApplication>? _creditMemoApplications;
        private IRepository<JobTimeEntry>? _jobTimeEntries;

        /// <summary>
        /// Only stores the context. No repository or transaction is created here, so constructing a
        /// unit of work does no database work.
        /// </summary>
        public UnitOfWork(ApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The ??= pattern is used by every repository property: the first read builds a Repository
        /// over the shared context and stores it, and later reads return that same object. For
        /// example, reading Companies twice yields one instance.
        /// </summary>
        public IRepository<Company> Companies =>
            _companies ??= new Repository<Company>(_context);

        public IRepository<CompanyOperatingCosts> CompanyOperatingCosts =>
            _companyOperatingCosts ??= new Repository<CompanyOperatingCosts>(_context);

        public IRepository<CompanyPreferences> CompanyPreferences =>
            _companyPreferences ??= new Repository<CompanyPreferences>(_context);

        public IRepository<AiItemPrediction> AiItemPredictions =>
            _aiItemPredictions ??= new Repository<AiItemPrediction>(_context);

        public IRepository<PowderUsageLog> PowderUsageLogs =>
            _powderUsageLogs ??= new Repository<PowderUsageLog>(_context);

        public IRepository<Customer> Customers =>
            _customers ??= new Repository<Customer>(_context);

        public IRepository<Job> Jobs =>
            _jobs ??= new Repository<Job>(_context);

        public IRepository<JobDailyPriority> JobDailyPriorities =>
            _jobDailyPriorities ??= new Repository<JobDailyPriority>(_context);

        public IRepository<JobItem> JobItems =>
            _jobItems ??= new Repository<JobItem>(_context);

        public IRepository<JobItemCoat> JobItemCoats =>
            _jobItemCoats ??= new Repository<JobItemCoat>(_context);

        public IRepository<JobChangeHistory> JobChangeHistories =>
            _jobChangeHistories ??= new Repository<JobChangeHistory>(_context);

        public IRepository<Quote> Quotes =>
            _quotes ??= new Repository<Quote>(_context);

        public IRepository<QuotePhoto> QuotePhotos =>
            _quotePhotos ??= new Repository<QuotePhoto>(_context);

        public IRepository<QuoteItem> QuoteItems =>
            _quoteItems ??= new Repository<QuoteItem>(_context);

        public IRepository<QuoteItemCoat> QuoteItemCoats =>
            _quoteItemCoats ??= new Repository<QuoteItemCoat>(_context);

        public IRepository<QuoteItemPrepService> QuoteItemPrepServices =>
            _quoteItemPrepServices ??= new Repository<QuoteItemPrepService>(_context);

        public IRepository<QuoteChangeHistory> QuoteChangeHistories =>
            _quoteChangeHistories ??= new Repository<QuoteChangeHistory>(_context);

        public IRepository<InventoryItem> InventoryItems =>
            _inventoryItems ??= new Repository<InventoryItem>(_context);

        public IRepository<InventoryTransaction> InventoryTransactions =>
            _inventoryTransactions ??= new Repository<InventoryTransaction>(_context);

        /// <summary>
        /// The backing field is named _equipment, without a plural, but follows the same lazy
        /// pattern as the rest.
        /// </summary>
        public IRepository<Equipment> Equipment =>
            _equipment ??= new Repository<Equipment>(_context);

        public IRepository<OvenCost> OvenCosts =>
            _ovenCosts ??= new Repository<OvenCost>(_context);

        public IRepository<MaintenanceRecord> MaintenanceRecords =>
            _maintenanceRecords ??= new Repository<MaintenanceRecord>(_context);

        public IRepository<Vendor> Vendors =>
            _vendors ??= new Repository<Vendor>(_context);

        public IRepository<JobPhoto> JobPhotos =>
            _jobPhotos ??= new Repository<JobPhoto>(_context);

        public IRepository<JobNote> JobNotes =>
            _jobNotes ??= new Repository<JobNote>(_context);

        public IRepository<CustomerNote> CustomerNotes =>
            _customerNotes ??= new Repository<CustomerNote>(_context);

        public IRepository<JobStatusHistory> JobStatusHistory =>
            _jobStatusHistory ??= new Repository<JobStatusHistory>(_context);

        public IRepository<PricingTier> PricingTiers =>
            _pricingTiers ??= new Repository<PricingTier>(_context);

        public IRepository<JobStatusLookup> JobStatusLookups =>
            _jobStatusLookups ??= new Repository<JobStatusLookup>(_context);

        public IRepository<JobPriorityLookup> JobPriorityLookups =>
            _jobPriorityLookups ??= new Repository<JobPriorityLookup>(_context);

        public IRepository<QuoteStatusLookup> QuoteStatusLookups =>
            _quoteStatusLookups ??= new Repository<QuoteStatusLookup>(_context);

        public IRepository<InventoryCategoryLookup> InventoryCategoryLookups =>
            _inventoryCategoryLookups ??= new Repository<InventoryCategoryLookup>(_context);

        public IRepository<AppointmentStatusLookup> AppointmentStatusLookups =>
            _appointmentStatusLookups ??= new Repository<AppointmentStatusLookup>(_context);

        public IRepository<AppointmentTypeLookup> AppointmentTypeLookups =>
            _appointmentTypeLookups ??= new Repository<AppointmentTypeLookup>(_context);

        public IRepository<PrepService> PrepServices =>
            _prepServices ??= new Repository<PrepService>(_context);

        public IRepository<ShopWorker> ShopWorkers =>
            _shopWorkers ??= new Repository<ShopWorker>(_context);

        /// <summary>
        /// Properties appear in a different order from their fields. Each property still pairs only
        /// with the field of its own entity type.
        /// </summary>
        public IRepository<ShopWorkerRoleCost> ShopWorkerRoleCosts =>
            _shopWorkerRoleCosts ??= new Repository<ShopWorkerRoleCost>(_context);

        public IRepository<ReworkRecord> ReworkRecords =>
            _reworkRecords ??= new Repository<ReworkRecord>(_context);

        public IRepository<Refund> Refunds =>
            _refunds ??= new Repository<Refund>(_context);

        public IRepository<CreditMemo> CreditMemos =>
            _creditMemos ??= new Repository<CreditMemo>(_context);

        public IRepository<CreditMemoApplication> CreditMemoApplications =>
            _creditMemoApplications ??= new Repository<CreditMemoApplication>(_context);

        public IRepository<JobTimeEntry> JobTimeEntries =>
            _jobTimeEntries ??= new Repository<JobTimeEntry>(_context);

        public IRepository<Appointment> Appointments =>
            _appointments ??= new Repository<Appointment>(_context);

        public IRepository<CatalogCategory> CatalogCategories =>
            _catalogCategories ??= new Repository<CatalogCategory>(_context);

        public IRepository<CatalogItem> CatalogItems =>
            _catalogItems ??= new Repository<CatalogItem>(_context);

        public IRepository<NotificationLog> NotificationLogs =>
            _notificationLogs ??= new Repository<NotificationLog>(_context);

        public IRepository<NotificationTemplate> NotificationTemplates =>
            _notificationTemplates ??= new Repository<NotificationTemplate>(_context);

        public IRepository<SubscriptionPlanConfig> SubscriptionPlanConfigs =>
            _subscriptionPlanConfigs ??= new Repository<SubscriptionPlanConfig>(_context);

        public IRepository<BugReport> BugReports =>
            _bugReports ??= new Repository<BugReport>(_context);

        public IRepository<ManufacturerLookupPattern> ManufacturerLookupPatterns =>
            _manufacturerLookupPatterns ??= new Repository<ManufacturerLookupPattern>(_context);

        public IRepository<GiftCertificate> GiftCertificates =>
            _giftCertificates ??= new Repository<GiftCertificate>(_context);

        public IRepository<GiftCertificateRedemption> GiftCertificateRedemptions =>
            _giftCertificateRedemptions ??= new Repository<GiftCertificateRedemption>(_context);

        public IRepository<JobTemplate> JobTemplates =>
            _jobTemplates ??= new Repository<JobTemplate>(_context);

        public IRepository<JobTemplateItem> JobTemplateItems =>
            _jobTemplateItems ??= new Repository<JobTemplateItem>(_context);

        public IRepository<JobTemplateItemCoat> JobTemplateItemCoats =>
            _jobTemplateItemCoats ??= new Repository<JobTemplateItemCoat>(_context);

        public IRepository<JobTemplateItemPrepService> JobTemplateItemPrepServices =>
            _jobTemplateItemPrepServices ??= new Repository<JobTemplateItemPrepService>(_context);

        public IRepository<PurchaseOrder> PurchaseOrders =>
            _purchaseOrders ??= new Repository<PurchaseOrder>(_context);

        public IRepository<PurchaseOrderItem> PurchaseOrderItems =>
            _purchaseOrderItems ??= new Repository<PurchaseOrderItem>(_context);

        public IRepository<OvenBatch> OvenBatches =>
            _ovenBatches ??= new Repository<OvenBatch>(_context);

        public IRepository<OvenBatchItem> OvenBatchItems =>
            _ovenBatchItems ??= new Repository<OvenBatchItem>(_context);

        public IRepository<Invoice> Invoices =>
            _invoices ??= new Repository<Invoice>(_context);

        public IRepository<InvoiceItem> InvoiceItems =>
            _invoiceItems ??= new Repository<InvoiceItem>(_context);

        public IRepository<Payment> Payments =>
            _payments ??= new Repository<Payment>(_context);

        public IRepository<Deposit> Deposits =>
            _deposits ??= new Repository<Deposit>(_context);

        public IRepository<Account> Accounts =>
            _accounts ??= new Repository<Account>(_context);

        public IRepository<Bill> Bills =>
            _bills ??= new Repository<Bill>(_context);

        public IRepository<BillLineItem> BillLineItems =>
            _billLineItems ??= new Repository<BillLineItem>(_context);

        public IRepository<BillPayment> BillPayments =>
            _billPayments ??= new Repository<BillPayment>(_context);

        public IRepository<Expense> Expenses =>
            _expenses ??= new Repository<Expense>(_context);

        /// <summary>
        /// Writes all pending changes tracked by the shared context and returns the number of state
        /// entries EF Core reports as written. With nothing pending it returns 0.
        /// </summary>
        public async Task<int> SaveChangesAsync()
        {
            return await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Alias for SaveChangesAsync, so both names give the same result.
        /// </summary>
        public async Task<int> CompleteAsync()
        {
            return await SaveChangesAsync();
        }

        /// <summary>
        /// Runs the operation, saves and commits as one unit inside the context's execution
        /// strategy. EF Core requires a user-started transaction to sit inside the strategy when a
        /// retrying strategy is configured, so the whole block can be replayed on a transient
        /// failure. The operation may therefore run more than once and should not have side effects
        /// outside the database.
        /// </summary>
        public async Task ExecuteInTransactionAsync(Func<Task> operation)
        {
            var strategy = _context.Database.CreateExecutionStrategy();
            // The state argument is null and the lambda ignores dbCtx and state, using the
            // captured _context instead. The bool result only satisfies the generic signature.
            await strategy.ExecuteAsync<object?, bool>(null, async (dbCtx, state, ct) =>
            {
                // await using disposes the transaction when the lambda exits, whether it commits,
                // rolls back or throws.
                await using var tx = await _context.Database.BeginTransactionAsync(ct);
                try
                {
                    await operation();
                    // Saving here, before the commit, means the operation only has to change
                    // tracked entities. Its pending changes become part of the transaction without
                    // it calling save itself.
                    await _context.SaveChangesAsync(ct);
                    await tx.CommitAsync(ct);
                    return true;
                }
                catch
                {
                    // Rolls back and rethrows the original exception, so the execution strategy
                    // can decide whether to retry. Entities the operation changed remain in the
                    // change tracker after the rollback. ClearChangeTracker is the available way
                    // to discard them.
                    await tx.RollbackAsync(ct);
                    throw;
                }
            }, null);
        }

        /// <summary>
        /// Same flow as the non-generic overload, but passes back the operation's value. The value
        /// is returned only after the save and commit succeed. If either fails, the caller gets the
        /// exception instead of the result.
        /// </summary>
        public async Task<T> ExecuteInTransactionAsync<T>(Func<Task<T>> operation)
        {
            var strategy = _context.Database.CreateExecutionStrategy();
            // The strategy's result type is T, so the value returned from inside the lambda flows
            // out unchanged as this method's result.
            return await strategy.ExecuteAsync<object?, T>(null, async (dbCtx, state, ct) =>
            {
                await using var tx = await _context.Database.BeginTransactionAsync(ct);
                try
                {
                    var result = await operation();
                    await _context.SaveChangesAsync(ct);
                    await tx.CommitAsync(ct);
                    return result;
                }
                catch
                {
                    await tx.RollbackAsync(ct);
                    throw;
                }
            }, null);
        }

        /// <summary>
        /// Detaches every entity the shared context tracks, discarding unsaved changes for all
        /// repositories at once. Entities loaded earlier must be queried again to be tracked.
        /// </summary>
        public void ClearChangeTracker()
        {
            _context.ChangeTracker.Clear();
        }

        /// <summary>
        /// Starts a manual transaction and keeps it in _transaction. The expected order is this
        /// call, then work through the repositories, then CommitTransactionAsync or
        /// RollbackTransactionAsync. Unlike ExecuteInTransactionAsync, it does not go through the
        /// execution strategy.
        /// </summary>
        public async Task BeginTransactionAsync()
        {
            _transaction = await _context.Database.BeginTransactionAsync();
        }

        /// <summary>
        /// Saves pending changes and then commits. Any failure rolls back and rethrows. The finally
        /// block always releases the transaction so a later BeginTransactionAsync starts fresh.
        /// </summary>
        public async Task CommitTransactionAsync()
        {
            try
            {
                await SaveChangesAsync();

                // When no transaction is open, only the save runs, so calling this without
                // BeginTransactionAsync still writes the changes.
                if (_transaction != null)
                    await _transaction.CommitAsync();
            }
            catch
            {
                // RollbackTransactionAsync disposes the transaction and sets _transaction to null.
                // On this path the check in the finally block sees null and does not dispose it a
                // second time.
                await RollbackTransactionAsync();
                throw;
            }
            finally
            {
                // Reached after a successful commit and after a rollback. Only the success path
                // still has a non-null transaction to dispose here.
                if (_transaction != null)
                {
                    await _transaction.DisposeAsync();
                    _transaction = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open. Rolling back undoes database work but leaves
        /// the change tracker's entities and their states as they are.
        /// </summary>
        public async Task RollbackTransactionAsync()
        {
            if (_transaction != null)
            {
                await _transaction.RollbackAsync();
                await _transaction.DisposeAsync();
                _transaction = null;
            }
        }

        /// <summary>
        /// Disposes any open manual transaction before the context that owns its connection. Every
        /// cached repository shares this context, so none of them can be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _transaction?.Dispose();
            _context.Dispose();
        }
    }
}
