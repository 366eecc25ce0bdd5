// Stands in for SQL Server, which cannot run here: hands the work to SQLite and makes SQLite
// accept what the code sends SQL Server.
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;

namespace SqlServerStandIn;

/// <summary>
/// Configures a context that is written for SQL Server to run on SQLite instead.
/// </summary>
public static class SqlServerStandInExtensions
{
    private static readonly SqlServerFunctionsInterceptor _functionsInterceptor = new();
    private static readonly SqlParameterCommandInterceptor _commandInterceptor = new();

    /// <summary>
    /// Uses SQLite at <paramref name="connectionString"/> in place of SQL Server: registers the
    /// SQL Server function NEWID() on every connection, accepts SqlClient parameters in raw SQL,
    /// and gives text columns the case-insensitive NOCASE collation. Foreign keys are not enforced:
    /// the model seeds default pricing tiers under CompanyId 0, which names no company.
    /// </summary>
    public static DbContextOptionsBuilder UseSqlServerStandIn(
        this DbContextOptionsBuilder optionsBuilder, string connectionString)
    {
        optionsBuilder.UseSqlite(new SqliteConnectionStringBuilder(connectionString) { ForeignKeys = false }.ToString());
        optionsBuilder.AddInterceptors(_functionsInterceptor, _commandInterceptor);
        optionsBuilder.ReplaceService<IProviderConventionSetBuilder, CaseInsensitiveConventionSetBuilder>();
        return optionsBuilder;
    }
}
