/*
 * Holds the injected SqlSugar client so that repositories reach the database through one object.
 */
using SqlSugar;

namespace Valrelio.ScheduledTaskSystem.Repository;

/// <summary>
///     数据库上下文
/// </summary>
public class StoreDbContext
{
    public StoreDbContext(ISqlSugarClient db)
    {
        Db = db;
    }

    public ISqlSugarClient Db { get; }
}
