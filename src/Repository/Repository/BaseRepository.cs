/*
 * Generic read repository that queries table T through the shared SqlSugar client and returns the
 * first row matching a raw SQL condition with named parameters, or null when none matches.
 */
using Valrelio.ScheduledTaskSystem.Repository.IRepository;

namespace Valrelio.ScheduledTaskSystem.Repository.Repository;

/// <summary>
///     通用仓储
/// </summary>
public class BaseRepository<T> : IBaseRepository<T> where T : class, new()
{
    private readonly StoreDbContext _context;

    public BaseRepository(StoreDbContext context)
    {
        _context = context;
    }

    public Task<T?> GetFirstAsync(string where, object parameters)
    {
        return _context.Db.Queryable<T>().Where(where, parameters).FirstAsync();
    }
}
