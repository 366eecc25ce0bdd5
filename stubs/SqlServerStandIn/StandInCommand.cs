// Stands in for SQL Server, which cannot run here: a command that hands the work to a
// SqliteCommand.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Passes everything to the wrapped SqliteCommand, except that its parameter collection copies
/// parameters of other providers into SqliteParameters, and a duplicate-key failure is raised with
/// SQL Server's wording.
/// </summary>
internal sealed class StandInCommand : DbCommand
{
    private readonly SqliteCommand _command;
    private readonly StandInParameterCollection _parameters;

    public StandInCommand(SqliteCommand command)
    {
        _command = command;
        _parameters = new StandInParameterCollection(command.Parameters);
    }

    [AllowNull]
    public override string CommandText
    {
        get => _command.CommandText;
        set => _command.CommandText = value;
    }

    public override int CommandTimeout
    {
        get => _command.CommandTimeout;
        set => _command.CommandTimeout = value;
    }

    public override CommandType CommandType
    {
        get => _command.CommandType;
        set => _command.CommandType = value;
    }

    public override bool DesignTimeVisible
    {
        get => _command.DesignTimeVisible;
        set => _command.DesignTimeVisible = value;
    }

    public override UpdateRowSource UpdatedRowSource
    {
        get => _command.UpdatedRowSource;
        set => _command.UpdatedRowSource = value;
    }

    protected override DbConnection? DbConnection
    {
        get => _command.Connection;
        set => _command.Connection = (SqliteConnection?)value;
    }

    protected override DbTransaction? DbTransaction
    {
        get => _command.Transaction;
        set => _command.Transaction = (SqliteTransaction?)value;
    }

    protected override DbParameterCollection DbParameterCollection => _parameters;

    public override void Cancel() => _command.Cancel();

    public override void Prepare() => _command.Prepare();

    /// <summary>
    /// CreateParameter hands back a SqliteParameter, not the SqlParameter a SQL Server command
    /// would create.
    /// </summary>
    protected override DbParameter CreateDbParameter() => _command.CreateParameter();

    public override int ExecuteNonQuery() => Run(() => _command.ExecuteNonQuery());

    public override object? ExecuteScalar() => Run(() => _command.ExecuteScalar());

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        => Run(() => _command.ExecuteReader(behavior));

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        => RunAsync(() => _command.ExecuteNonQueryAsync(cancellationToken));

    public override Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken)
        => RunAsync(() => _command.ExecuteScalarAsync(cancellationToken));

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(
        CommandBehavior behavior, CancellationToken cancellationToken)
        => await RunAsync(async () => (DbDataReader)await _command.ExecuteReaderAsync(behavior, cancellationToken));

    // SQLITE_CONSTRAINT_UNIQUE and SQLITE_CONSTRAINT_PRIMARYKEY.
    private static bool IsDuplicateKey(SqliteException exception)
        => exception.SqliteExtendedErrorCode is 2067 or 1555;

    /// <summary>
    /// SQL Server reports a unique-index violation as "Cannot insert duplicate key row"; the same
    /// failure on SQLite carries that wording ahead of SQLite's own text.
    /// </summary>
    private static SqliteException DuplicateKey(SqliteException exception)
        => new($"Cannot insert duplicate key row. {exception.Message}", exception.SqliteErrorCode, exception.SqliteExtendedErrorCode);

    private static T Run<T>(Func<T> execute)
    {
        try
        {
            return execute();
        }
        catch (SqliteException exception) when (IsDuplicateKey(exception))
        {
            // A duplicate key surfaces here as a SqliteException whose message starts with SQL
            // Server's wording, whereas SQL Server's client raises a SqlException; code that
            // checks the exception type or SQL Server error number will not recognise it, only a
            // check on the message text will.
            throw DuplicateKey(exception);
        }
    }

    private static async Task<T> RunAsync<T>(Func<Task<T>> execute)
    {
        try
        {
            return await execute();
        }
        catch (SqliteException exception) when (IsDuplicateKey(exception))
        {
            throw DuplicateKey(exception);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _command.Dispose();
        base.Dispose(disposing);
    }
}
