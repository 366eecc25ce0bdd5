/*
 * Checks the unit of work's transaction helpers, the generic repository's soft-delete, company
 * filtering, paging and hard delete, and the platform settings store. Each test gets its services
 * from a scope made by app.RequestScope and checks the results through a separate app.RawContext.
 * That raw context uses IgnoreQueryFilters, so soft-deleted rows and other companies' rows stay
 * visible to the checks. Every row name or key goes through Unique, so tests that share the
 * fixture's database never match each other's rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;

namespace PowderCoating.Tests;

/// <summary>The unit of work, the repositories and the platform settings store.</summary>
[Collection(AppCollection.Name)]
public class DataAccessTests(AppFixture app)
{
    /// <summary>
    /// The prefix plus the first eight hex characters of a new GUID. The "N" format has no hyphens,
    /// so a call gives "UOW-" followed by eight characters.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Looks for an exact company name in both tables and returns the pair (customer, vendor). It
    /// uses its own context, so it sees what reached the database rather than what a scope's change
    /// tracker holds. Filters are ignored, so soft-deleted rows and rows of any company still
    /// count.
    /// </summary>
    private async Task<(bool Customer, bool Vendor)> ExistsAsync(string name)
    {
        await using var db = app.RawContext();
        return (await db.Customers.IgnoreQueryFilters().AnyAsync(c => c.CompanyName == name),
                await db.Vendors.IgnoreQueryFilters().AnyAsync(v => v.CompanyName == name));
    }

    [Fact]
    public async Task UnitOfWork_TransactionCommitsWritesOfSeveralRepositoriesTogether()
    {
        var name = Unique("UOW-");
        // The scope is closed before the checks, so they read only what the transaction committed.
        await using (var scope = app.RequestScope())
        {
            var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
            // The delegate adds both rows without saving them itself. The test expects
            // ExecuteInTransactionAsync to save and commit both together and to hand back the
            // delegate's 42.
            var result = await uow.ExecuteInTransactionAsync(async () =>
            {
                await uow.Customers.AddAsync(new Customer { CompanyName = name });
                await uow.Vendors.AddAsync(new Vendor { CompanyName = name });
                return 42;
            });
            Assert.Equal(42, result);
        }

        Assert.Equal((true, true), await ExistsAsync(name));
        await using var db = app.RawContext();
        // The scope was made without an email, and the vendor is expected to carry the demo user's
        // company. The repository add therefore has to stamp the company of the scope's user.
        var demoId = (await db.Users.SingleAsync(u => u.Email == AppFixture.DemoUserEmail)).CompanyId;
        Assert.Equal(demoId, (await db.Vendors.IgnoreQueryFilters().SingleAsync(v => v.CompanyName == name)).CompanyId);
    }

    /// <summary>
    /// Both data rows run the same failing work, once through the overload without a result and
    /// once through the overload with one.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UnitOfWork_OperationThrows_RollsBackEverySavedWrite_AndRethrowsTheOriginal(bool withResult)
    {
        var name = Unique("RB-");
        await using var scope = app.RequestScope();
        var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
        var boom = new InvalidOperationException("boom");
        // The customer is saved with CompleteAsync inside the transaction, and the vendor is only
        // staged. So the rollback must undo an already saved write and also drop a pending one.
        async Task Operation()
        {
            await uow.Customers.AddAsync(new Customer { CompanyName = name });
            await uow.CompleteAsync();
            await uow.Vendors.AddAsync(new Vendor { CompanyName = name });
            throw boom;
        }

        var thrown = withResult
            ? await Assert.ThrowsAsync<InvalidOperationException>(() => uow.ExecuteInTransactionAsync(async () => { await Operation(); return 1; }))
            : await Assert.ThrowsAsync<InvalidOperationException>(() => uow.ExecuteInTransactionAsync(Operation));

        // Same, not just the same type: the original instance has to come out, not a wrapper.
        Assert.Same(boom, thrown);
        Assert.Equal((false, false), await ExistsAsync(name));
        // After the failure the context must still work. Once the tracker is cleared, a save
        // writes nothing, and the names are still absent afterwards.
        uow.ClearChangeTracker();
        Assert.Equal(0, await uow.SaveChangesAsync());
        Assert.Equal((false, false), await ExistsAsync(name));
    }

    [Fact]
    public async Task UnitOfWork_LegacyTransaction_CommitWrites_RollbackAndFailedCommitLeaveNothing()
    {
        var committed = Unique("LC-");
        var rolledBack = Unique("LR-");
        var failed = Unique("LF-");
        await using var scope = app.RequestScope();
        var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();

        // Legacy explicit form. The customer is added without a save, yet it exists afterwards, so
        // CommitTransactionAsync saves pending changes before committing.
        await uow.BeginTransactionAsync();
        await uow.Customers.AddAsync(new Customer { CompanyName = committed });
        await uow.CommitTransactionAsync();

        // This rollback has to undo a SaveChangesAsync made inside the transaction. Clearing the
        // tracker afterwards keeps the rolled-back customer from being carried into the next
        // transaction.
        await uow.BeginTransactionAsync();
        await uow.Customers.AddAsync(new Customer { CompanyName = rolledBack });
        await uow.SaveChangesAsync();
        await uow.RollbackTransactionAsync();
        uow.ClearChangeTracker();

        // The second customer repeats the first one's e-mail, so the commit's save fails after
        // the first one was written inside the transaction.
        await uow.BeginTransactionAsync();
        var email = failed + "@dup.example";
        await uow.Customers.AddAsync(new Customer { CompanyName = failed, Email = email });
        await uow.SaveChangesAsync();
        await uow.Customers.AddAsync(new Customer { CompanyName = failed, Email = email });
        // The duplicate email makes the commit's save throw DbUpdateException. The first customer,
        // already saved in this transaction, must then be gone too, as the last check shows.
        await Assert.ThrowsAsync<DbUpdateException>(() => uow.CommitTransactionAsync());

        // Only the committed name exists, and only as a customer.
        Assert.Equal((true, false), await ExistsAsync(committed));
        Assert.Equal((false, false), await ExistsAsync(rolledBack));
        Assert.Equal((false, false), await ExistsAsync(failed));
    }

    [Fact]
    public async Task Repository_SoftDeletedRowHiddenUnlessFiltersIgnored_PagingCountsVisibleRows_HardDeleteRemoves()
    {
        var prefix = Unique("SD-");
        await using var scope = app.RequestScope();
        var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
        var customers = uow.Customers;
        // The returned entities are kept in a list so that their Ids, filled in by CompleteAsync,
        // can be used below.
        var added = (await customers.AddRangeAsync(
            new[] { "a", "b", "c" }.Select(s => new Customer { CompanyName = prefix + s }))).ToList();
        await uow.CompleteAsync();

        // Soft delete only marks the row. The tracker is cleared so that the reads below go to the
        // database and not to the cached entity.
        await customers.SoftDeleteAsync(added[0].Id);
        await uow.CompleteAsync();
        uow.ClearChangeTracker();

        // With default filters the soft-deleted row is invisible. With ignoreQueryFilters it comes
        // back with IsDeleted set, and the counts go from 2 visible to 3 in all.
        Assert.Null(await customers.GetByIdAsync(added[0].Id));
        Assert.True((await customers.GetByIdAsync(added[0].Id, ignoreQueryFilters: true))!.IsDeleted);
        Assert.Equal(2, await customers.CountAsync(c => c.CompanyName.StartsWith(prefix)));
        Assert.Equal(3, await customers.CountAsync(c => c.CompanyName.StartsWith(prefix), ignoreQueryFilters: true));

        // Page 2 with a page size of 1 over the visible rows b and c holds only c. The total
        // counts the 2 visible rows, not the 3 stored.
        var (items, total) = await customers.GetPagedAsync(2, 1, c => c.CompanyName.StartsWith(prefix));
        Assert.Equal(2, total);
        Assert.Equal([prefix + "c"], items.Select(c => c.CompanyName));

        // DeleteAsync removes the row physically: even ignoring filters it is no longer found.
        await customers.DeleteAsync(added[1].Id);
        await uow.CompleteAsync();
        Assert.Null(await customers.GetByIdAsync(added[1].Id, ignoreQueryFilters: true));
    }

    [Fact]
    public async Task Repository_AnotherCompanysRowIsNotVisible_NorDeletableById()
    {
        // A second company gets a customer written through the raw context with its CompanyId set
        // explicitly, bypassing the repository's stamping.
        var other = await TestData.AddCompanyAsync(app, "UOW");
        var name = Unique("OTHER-");
        int otherId;
        await using (var db = app.RawContext())
        {
            var row = new Customer { CompanyId = other.Id, CompanyName = name };
            db.Customers.Add(row);
            await db.SaveChangesAsync();
            otherId = row.Id;
        }

        await using var scope = app.RequestScope();
        var uow = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
        // The scope's company filter must hide the foreign row from lookup by id, from predicate
        // search and from the full list.
        Assert.Null(await uow.Customers.GetByIdAsync(otherId));
        Assert.Empty(await uow.Customers.FindAsync(c => c.CompanyName == name));
        Assert.DoesNotContain(await uow.Customers.GetAllAsync(), c => c.Id == otherId);
        // Deleting by the foreign Id is expected to have no effect on that row.
        await uow.Customers.DeleteAsync(otherId);
        await uow.CompleteAsync();

        // The row is still found with its original company.
        var seen = await uow.Customers.FirstOrDefaultAsync(c => c.CompanyName == name, ignoreQueryFilters: true);
        Assert.Equal(other.Id, seen!.CompanyId);
    }

    [Fact]
    public async Task PlatformSettings_SetInsertsThenUpdates_UnknownKeyIsNull_ListOrdersByGroupThenKey()
    {
        // The key starts with "ps.", and the child keys below add suffixes, so every row of this
        // test matches StartsWith(key).
        var key = Unique("ps.");
        await using var scope = app.RequestScope();
        var settings = scope.ServiceProvider.GetRequiredService<IPlatformSettingsService>();

        // An unknown key reads as null. The first SetAsync inserts the row and the second updates
        // the same row with a new value and an updater.
        Assert.Null(await settings.GetAsync(key));
        await settings.SetAsync(key, "one");
        await settings.SetAsync(key, "two", "admin@shop.example");
        Assert.Equal("two", await settings.GetAsync(key));

        await using (var db = app.RawContext())
        {
            var row = await db.PlatformSettings.SingleAsync(s => s.Key == key);
            Assert.Equal("admin@shop.example", row.UpdatedBy);
            // UpdatedAt is expected in UTC and within the last minute.
            Assert.True(row.UpdatedAt > DateTime.UtcNow.AddMinutes(-1));
            // The row created by SetAsync has whatever group SetAsync gives it, and the expected
            // order puts it ahead of Alpha. Within Alpha, .b sorts before .c by key, and Zeta
            // comes last.
            db.PlatformSettings.AddRange(
                new PlatformSetting { Key = key + ".a", GroupName = "Zeta" },
                new PlatformSetting { Key = key + ".c", GroupName = "Alpha" },
                new PlatformSetting { Key = key + ".b", GroupName = "Alpha" });
            await db.SaveChangesAsync();
        }

        var mine = (await settings.GetAllAsync()).Where(s => s.Key.StartsWith(key)).Select(s => s.Key);
        Assert.Equal([key, key + ".b", key + ".c", key + ".a"], mine);
    }
}
