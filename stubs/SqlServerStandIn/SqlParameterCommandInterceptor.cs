// Stands in for SQL Server, which cannot run here: lets the SQLite commands that do its work take
// parameters made for SQL Server.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn;

/// <summary>
/// Hands EF a command that wraps each SqliteCommand, so that raw SQL can be given
/// Microsoft.Data.SqlClient.SqlParameter objects (SQLite only takes SqliteParameter).
/// </summary>
internal sealed class SqlParameterCommandInterceptor : DbCommandInterceptor
{
    public override DbCommand CommandCreated(CommandEndEventData eventData, DbCommand result)
    {
        // EF opens the connection before it creates a command; a connection the caller opened
        // before EF saw it gets its functions here.
        SqlServerFunctionsInterceptor.Register(result.Connection);

        return result is SqliteCommand sqliteCommand
            ? new StandInCommand(sqliteCommand)
            : result;
    }
}
