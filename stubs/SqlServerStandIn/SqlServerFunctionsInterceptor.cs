// Stands in for SQL Server, which cannot run here: gives the SQLite connections that do its work
// the SQL Server functions the model's SQL uses.
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn;

/// <summary>
/// Registers NEWID() (used by HasDefaultValueSql) on each SQLite connection EF opens, and a
/// case-insensitive instr() (what EF's string Contains turns into), as SQL Server's default
/// collation compares.
/// </summary>
internal sealed class SqlServerFunctionsInterceptor : DbConnectionInterceptor
{
    // A SqliteConnection keeps its functions and creates them again on every later Open, so
    // registering once per connection object is enough.
    private static readonly ConditionalWeakTable<SqliteConnection, object> _registered = new();

    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        Register(connection);
    }

    public override Task ConnectionOpenedAsync(
        DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        Register(connection);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Registers the functions on <paramref name="connection"/> unless already done; works on a
    /// connection that was opened before EF saw it.
    /// </summary>
    public static void Register(DbConnection? connection)
    {
        if (connection is not SqliteConnection sqliteConnection
            || _registered.TryGetValue(sqliteConnection, out _))
            return;

        // Upper case with dashes: how SQL Server shows NEWID() and how EF stores a Guid on SQLite.
        sqliteConnection.CreateFunction("NEWID", () => Guid.NewGuid().ToString().ToUpperInvariant());
        sqliteConnection.CreateFunction<string?, string?, int?>(
            "instr",
            (text, search) => text is null || search is null
                ? null
                : text.IndexOf(search, StringComparison.OrdinalIgnoreCase) + 1,
            isDeterministic: true);
        _registered.AddOrUpdate(sqliteConnection, new object());
    }
}
