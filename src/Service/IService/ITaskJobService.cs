using Valrelio.ScheduledTaskSystem.Model.Entity.ScheduledTask;

namespace Valrelio.ScheduledTaskSystem.Service.IService;

/// <summary>
///     周期性任务服务
/// </summary>
public interface ITaskJobService
{
    /// <summary>
    ///     按名称查询周期性任务，不存在时为null
    /// </summary>
    /// <param name="jobName">任务名称</param>
    Task<TaskJob?> GetTaskJobByName(string jobName);
}
