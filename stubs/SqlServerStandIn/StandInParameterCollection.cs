// Stands in for SQL Server, which cannot run here: a parameter collection that hands SQLite what
// was meant for SQL Server.
using System.Collections;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Wraps a SqliteParameterCollection. A parameter of another provider (such as a
/// Microsoft.Data.SqlClient.SqlParameter) is added as a SqliteParameter with the same name and
/// value; everything else is passed on unchanged.
/// </summary>
internal sealed class StandInParameterCollection : DbParameterCollection
{
    private readonly SqliteParameterCollection _parameters;

    public StandInParameterCollection(SqliteParameterCollection parameters)
    {
        _parameters = parameters;
    }

    public override int Count => _parameters.Count;

    public override object SyncRoot => _parameters.SyncRoot;

    public override int Add(object value) => _parameters.Add((object)ToSqlite(value));

    public override void AddRange(Array values)
    {
        foreach (var value in values)
            Add(value);
    }

    public override void Clear() => _parameters.Clear();

    public override bool Contains(object value) => _parameters.Contains(value);

    public override bool Contains(string value) => _parameters.Contains(value);

    public override void CopyTo(Array array, int index) => _parameters.CopyTo(array, index);

    public override IEnumerator GetEnumerator() => _parameters.GetEnumerator();

    public override int IndexOf(object value) => _parameters.IndexOf(value);

    public override int IndexOf(string parameterName) => _parameters.IndexOf(parameterName);

    public override void Insert(int index, object value) => _parameters.Insert(index, (object)ToSqlite(value));

    public override void Remove(object value) => _parameters.Remove(value);

    public override void RemoveAt(int index) => _parameters.RemoveAt(index);

    public override void RemoveAt(string parameterName) => _parameters.RemoveAt(parameterName);

    protected override DbParameter GetParameter(int index) => _parameters[index];

    protected override DbParameter GetParameter(string parameterName) => _parameters[parameterName];

    protected override void SetParameter(int index, DbParameter value) => _parameters[index] = ToSqlite(value);

    protected override void SetParameter(string parameterName, DbParameter value)
        => _parameters[parameterName] = ToSqlite(value);

    private static SqliteParameter ToSqlite(object value)
        => value switch
        {
            SqliteParameter sqliteParameter => sqliteParameter,
            DbParameter parameter => new SqliteParameter(parameter.ParameterName, parameter.Value),
            _ => throw new InvalidCastException(
                $"Unable to add a parameter of type '{value.GetType()}' to a SQLite command."),
        };
}
