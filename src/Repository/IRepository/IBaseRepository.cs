namespace Valrelio.ScheduledTaskSystem.Repository.IRepository;

/// <summary>
///     通用仓储
/// </summary>
public interface IBaseRepository<T> where T : class, new()
{
    /// <summary>
    ///     查询符合条件的第一条数据
    /// </summary>
    /// <param name="where">条件(参数以@开头)</param>
    /// <param name="parameters">参数</param>
    Task<T?> GetFirstAsync(string where, object parameters);
}
