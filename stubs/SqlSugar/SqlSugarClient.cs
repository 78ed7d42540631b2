// Stand-in for SqlSugar (no registry serves it): only the query members the repositories call, over Npgsql and Dapper.
using Dapper;

using Npgsql;

namespace SqlSugar;

public interface ISqlSugarClient
{
    SugarQueryable<T> Queryable<T>() where T : class, new();
}

public class SqlSugarClient : ISqlSugarClient
{
    private readonly string _connectionString;

    public SqlSugarClient(string connectionString)
    {
        _connectionString = connectionString;
    }

    public SugarQueryable<T> Queryable<T>() where T : class, new()
    {
        return new SugarQueryable<T>(_connectionString);
    }
}

/// <summary>
///     查询表 T(表名即类名)
/// </summary>
public class SugarQueryable<T> where T : class, new()
{
    private readonly string _connectionString;
    private string _where = "1 = 1";
    private object? _parameters;

    public SugarQueryable(string connectionString)
    {
        _connectionString = connectionString;
    }

    public SugarQueryable<T> Where(string whereString, object parameters)
    {
        // In this stub each call replaces the previous condition and parameters, unlike SqlSugar,
        // which joins repeated Where calls with AND.
        _where      = whereString;
        _parameters = parameters;

        return this;
    }

    public async Task<T?> FirstAsync()
    {
        await using NpgsqlConnection connection = new(_connectionString);

        return await connection.QueryFirstOrDefaultAsync<T>($"SELECT * FROM {typeof(T).Name} WHERE {_where} LIMIT 1",
                                                            _parameters);
    }
}
