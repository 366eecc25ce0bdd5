/*
 * Writes an audit row for each added, modified or deleted tracked entity of the listed types
 * around every SaveChanges call. Before the save, the saving hooks read the change tracker and
 * build AuditLog records paired with their entries, kept per context in the pending table. After a
 * successful save, the saved hooks take that list out and insert each record with a parameterized
 * raw SQL INSERT, filling in store-generated ids for created rows. The acting user, company and IP
 * come from the current HTTP request, or "System" when there is none.
 */
using System.Data;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using PowderCoating.Core.Entities;

namespace PowderCoating.Infrastructure.Data;

/// <summary>
/// EF Core interceptor that automatically logs significant entity changes to AuditLog.
///
/// CRITICAL: db.AuditLogs.Add + SaveChanges() would trigger this interceptor recursively.
/// Fix: raw SQL INSERT bypasses EF Core entirely, so no recursion.
/// </summary>
public class AuditInterceptor : SaveChangesInterceptor
{
    /// <summary>
    /// Matched against the short CLR type name from GetType().Name with case-sensitive ordinal
    /// comparison, so a subclass with a different name is not audited.
    /// </summary>
    private static readonly HashSet<string> AuditedTypes = new(StringComparer.Ordinal)
    {
        "Customer", "Job", "Quote", "Equipment", "MaintenanceRecord",
        "Vendor", "ShopWorker", "InventoryItem", "Company",
        "Invoice", "Payment", "Bill", "BillPayment", "Deposit",
        "CreditMemo", "GiftCertificate", "ApplicationUser"
    };

    /// <summary>
    /// Dropped from both old and new JSON. A modification that touches only these columns is still
    /// logged as "Updated", with null old and new values.
    /// </summary>
    private static readonly HashSet<string> ExcludedProperties = new(StringComparer.Ordinal)
    {
        "LogoData", "ProfilePictureData", "Settings", "UpdatedAt", "CreatedAt"
    };

    /// <summary>
    /// Read on every save rather than at construction, so one interceptor instance picks up
    /// whichever request is current.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;

    // Audit entries captured during SavingChanges, inserted via raw SQL in SavedChanges.
    // ConditionalWeakTable automatically cleans up entries when the DbContext is GC'd.
    private readonly System.Runtime.CompilerServices.ConditionalWeakTable<DbContext, List<(AuditLog Log, EntityEntry Entry)>> _pending = new();

    /// <summary>
    /// Values are bound by parameter name, so a new column here needs a matching parameter in
    /// BuildParams.
    /// </summary>
    private const string InsertSql = """
        INSERT INTO AuditLogs
            (UserId, UserName, CompanyId, CompanyName, Action, EntityType, EntityId,
             EntityDescription, OldValues, NewValues, IpAddress, Timestamp)
        VALUES (@userId, @userName, @companyId, @companyName, @action, @entityType, @entityId,
                @entityDescription, @oldValues, @newValues, @ipAddress, @timestamp)
        """;

    public AuditInterceptor(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    // ── Save hooks ──────────────────────────────────────────────────────────

    public override InterceptionResult<int> SavingChanges(
        DbContextEventData eventData, InterceptionResult<int> result)
    {
        // Collecting here captures entity states and original values as they stand before EF
        // writes them.
        Collect(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        Collect(eventData.Context);
        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        // Reached only after the database write returned, so audit rows exist only for saves that
        // went through.
        FlushSync(eventData.Context);
        return base.SavedChanges(eventData, result);
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        // The flush is awaited before the base call, so the caller's SaveChangesAsync completes
        // only after the audit rows are written, and an audit insert that throws surfaces from
        // that call.
        await FlushAsync(eventData.Context, cancellationToken);
        return await base.SavedChangesAsync(eventData, result, cancellationToken);
    }

    // ── Internal ─────────────────────────────────────────────────────────────

    private void Collect(DbContext? context)
    {
        if (context is null) return;
        var entries = BuildEntries(context);
        // Each save replaces the list, so it records only its own changes; a save with nothing
        // to audit drops any list a failed save left behind.
        if (entries.Count > 0)
            _pending.AddOrUpdate(context, entries);
        else
            _pending.Remove(context);
    }

    private void FlushSync(DbContext? context)
    {
        if (context is null) return;
        // Entries are collected before the save and written only after it succeeds, so a failed
        // SaveChanges leaves no audit rows behind. If the save throws, the pending list stays in
        // the table until the context is collected or the next Collect replaces or drops it.
        if (!_pending.TryGetValue(context, out var entries)) return;

        // Removed before inserting, so an insert that throws partway leaves the remaining records
        // unwritten instead of having them picked up by a later flush.
        _pending.Remove(context);

        // One round trip per record, in change-tracker order; each keeps the timestamp taken when
        // it was collected.
        foreach (var pending in entries)
            InsertSync(context, WithInsertedId(pending));
    }

    private async Task FlushAsync(DbContext? context, CancellationToken ct)
    {
        if (context is null) return;
        if (!_pending.TryGetValue(context, out var entries)) return;

        // Same removal-before-insert order as the synchronous path.
        _pending.Remove(context);

        foreach (var pending in entries)
            await InsertAsync(context, WithInsertedId(pending), ct);
    }

    /// <summary>
    /// A store-generated key is known only once the insert has run, so a Created row reads its
    /// entity's Id again after the save.
    /// </summary>
    private static AuditLog WithInsertedId((AuditLog Log, EntityEntry Entry) pending)
    {
        // Updated and Deleted rows keep the Id read during BuildEntries. For example, an identity
        // key read as 0 before the insert becomes the generated value here, such as 42. An entity
        // with no Id property stays null.
        if (pending.Log.Action == "Created")
            pending.Log.EntityId = pending.Entry.Properties.FirstOrDefault(p => p.Metadata.Name == "Id")?.CurrentValue?.ToString();
        return pending.Log;
    }

    private List<(AuditLog Log, EntityEntry Entry)> BuildEntries(DbContext context)
    {
        var entries = new List<(AuditLog Log, EntityEntry Entry)>();
        // Read once per save, so every record from one save shares the same user, company and IP.
        var (userId, userName, companyId, ipAddress) = GetRequestContext();

        foreach (var entry in context.ChangeTracker.Entries())
        {
            var typeName = entry.Entity.GetType().Name;
            if (!AuditedTypes.Contains(typeName))
                continue;

            string action;
            string? oldValues = null;
            string? newValues = null;

            // Unchanged and Detached entries fall to the default case and produce no record.
            switch (entry.State)
            {
                case EntityState.Added:
                    action = "Created";
                    // Added entities are read before the insert, so a store-generated Id may still
                    // be temporary or zero at this point; the flush reads it again after the save.
                    newValues = SerializeProperties(entry.CurrentValues, null);
                    break;

                case EntityState.Modified:
                    // A soft delete is recognised only through a bool IsDeleted property flipping.
                    // For example, false to true gives "Deleted" and true to false gives
                    // "Restored". Entities without the property always log "Updated".
                    var isDeletedProp = entry.Properties.FirstOrDefault(p => p.Metadata.Name == "IsDeleted");
                    if (isDeletedProp?.CurrentValue is true &&
                        isDeletedProp.OriginalValue is false)
                    {
                        action = "Deleted";
                    }
                    else if (isDeletedProp?.CurrentValue is false &&
                             isDeletedProp.OriginalValue is true)
                    {
                        action = "Restored";
                    }
                    else
                    {
                        action = "Updated";
                    }
                    // Each side is compared against the other, so only changed properties appear.
                    // For example, a Name change from "A" to "B" gives {"Name":"A"} and
                    // {"Name":"B"}.
                    oldValues = SerializeProperties(entry.OriginalValues, entry.CurrentValues);
                    newValues = SerializeProperties(entry.CurrentValues, entry.OriginalValues);
                    break;

                case EntityState.Deleted:
                    action = "Deleted"; // Hard delete
                    // A hard delete records every non-excluded original value and leaves NewValues
                    // null.
                    oldValues = SerializeProperties(entry.OriginalValues, null);
                    break;

                default:
                    continue;
            }

            // Id is read from the current values; for Added rows this is the pre-insert value, for
            // example 0 for an identity key, which WithInsertedId replaces after the save.
            var entityId = entry.Properties.FirstOrDefault(p => p.Metadata.Name == "Id")?.CurrentValue?.ToString();
            var entityDescription = GetDescription(entry);
            // The entity's own CompanyId wins when it is a non-null int; otherwise the claim value
            // is used. For example, entity CompanyId 7 with claim 3 gives 7.
            var entryCompanyId = entry.Properties.FirstOrDefault(p => p.Metadata.Name == "CompanyId")?.CurrentValue as int? ?? companyId;

            entries.Add((new AuditLog
            {
                UserId = userId,
                UserName = userName,
                CompanyId = entryCompanyId,
                Action = action,
                EntityType = typeName,
                EntityId = entityId,
                EntityDescription = entityDescription,
                OldValues = oldValues,
                NewValues = newValues,
                IpAddress = ipAddress,
                Timestamp = DateTime.UtcNow,
            }, entry));
        }

        return entries;
    }

    /// <summary>
    /// With compareAgainst null, every non-excluded property is written. Otherwise only values that
    /// object.Equals finds different from the other set are written. Returns null rather than "{}"
    /// when nothing remains.
    /// </summary>
    private static string? SerializeProperties(PropertyValues values, PropertyValues? compareAgainst)
    {
        var dict = new Dictionary<string, object?>();
        foreach (var prop in values.Properties)
        {
            if (ExcludedProperties.Contains(prop.Name))
                continue;

            var val = values[prop];
            if (compareAgainst != null)
            {
                var orig = compareAgainst[prop];
                if (Equals(val, orig))
                    continue;
            }
            dict[prop.Name] = val;
        }

        return dict.Count > 0 ? JsonSerializer.Serialize(dict) : null;
    }

    private static string? GetDescription(EntityEntry entry)
    {
        // Probed in this order and the first non-blank string wins. For example, a Job carrying
        // both JobNumber and Name is described by its JobNumber. Non-string values are skipped.
        var descProps = new[] { "JobNumber", "QuoteNumber", "InvoiceNumber", "BillNumber",
            "PaymentNumber", "ReceiptNumber", "CertificateNumber", "Email", "CompanyName",
            "Name", "EquipmentName", "ItemName" };

        foreach (var name in descProps)
        {
            var prop = entry.Properties.FirstOrDefault(p => p.Metadata.Name == name);
            if (prop?.CurrentValue is string val && !string.IsNullOrWhiteSpace(val))
                return val;
        }
        return null;
    }

    private static void InsertSync(DbContext context, AuditLog log)
    {
        // Goes through context.Database, so it uses the context's connection and any transaction
        // it has open. It does not pass through SaveChanges, so this interceptor is not
        // re-entered.
        context.Database.ExecuteSqlRaw(InsertSql, BuildParams(log));
    }

    private static async Task InsertAsync(DbContext context, AuditLog log, CancellationToken ct)
    {
        await context.Database.ExecuteSqlRawAsync(InsertSql, BuildParams(log), ct);
    }

    /// <summary>
    /// A size of -1 maps to nvarchar(max). Nullable values become DBNull because a parameter whose
    /// Value is null is treated as not supplied. UserName, Action and EntityType are always set by
    /// BuildEntries and so are passed as they are.
    /// </summary>
    private static SqlParameter[] BuildParams(AuditLog log) =>
    [
        new("@userId", SqlDbType.NVarChar, -1) { Value = (object?)log.UserId ?? DBNull.Value },
        new("@userName", SqlDbType.NVarChar, -1) { Value = log.UserName },
        new("@companyId", SqlDbType.Int) { Value = (object?)log.CompanyId ?? DBNull.Value },
        new("@companyName", SqlDbType.NVarChar, -1) { Value = (object?)log.CompanyName ?? DBNull.Value },
        new("@action", SqlDbType.NVarChar, -1) { Value = log.Action },
        new("@entityType", SqlDbType.NVarChar, -1) { Value = log.EntityType },
        new("@entityId", SqlDbType.NVarChar, -1) { Value = (object?)log.EntityId ?? DBNull.Value },
        new("@entityDescription", SqlDbType.NVarChar, -1) { Value = (object?)log.EntityDescription ?? DBNull.Value },
        new("@oldValues", SqlDbType.NVarChar, -1) { Value = (object?)log.OldValues ?? DBNull.Value },
        new("@newValues", SqlDbType.NVarChar, -1) { Value = (object?)log.NewValues ?? DBNull.Value },
        new("@ipAddress", SqlDbType.NVarChar, -1) { Value = (object?)log.IpAddress ?? DBNull.Value },
        new("@timestamp", SqlDbType.DateTime2) { Value = log.Timestamp },
    ];

    private (string? UserId, string UserName, int? CompanyId, string? IpAddress) GetRequestContext()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        // Work outside a request is attributed to "System" with no company, so only an entity's
        // own CompanyId can fill that column.
        if (httpContext == null)
            return (null, "System", null, null);

        var user = httpContext.User;
        var userId = user.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        // Name falls back from the identity name to the email claim, then to "Unknown".
        var userName = user.Identity?.Name ?? user.FindFirst(ClaimTypes.Email)?.Value ?? "Unknown";
        var companyIdStr = user.FindFirst("CompanyId")?.Value;
        // A missing or non-numeric CompanyId claim gives null instead of throwing.
        int? companyId = int.TryParse(companyIdStr, out var parsed) ? parsed : null;

        // Null when the connection has no remote address, which binds as DBNull.
        var ipAddress = httpContext.Connection.RemoteIpAddress?.ToString();

        return (userId, userName, companyId, ipAddress);
    }
}
