// Stands in for SQL Server, which cannot run here: a command that hands the work to a
// SqliteCommand.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Passes everything to the wrapped SqliteCommand, except that its parameter collection copies
/// parameters of other providers into SqliteParameters.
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

    protected override DbParameter CreateDbParameter() => _command.CreateParameter();

    public override int ExecuteNonQuery() => _command.ExecuteNonQuery();

    public override object? ExecuteScalar() => _command.ExecuteScalar();

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        => _command.ExecuteReader(behavior);

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
        => _command.ExecuteNonQueryAsync(cancellationToken);

    public override Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken)
        => _command.ExecuteScalarAsync(cancellationToken);

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(
        CommandBehavior behavior, CancellationToken cancellationToken)
        => await _command.ExecuteReaderAsync(behavior, cancellationToken);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _command.Dispose();
        base.Dispose(disposing);
    }
}
