using Valrelio.ScheduledTaskSystem.Service.IService;

namespace Valrelio.ScheduledTaskSystem.Service.Service;

/// <summary>
///     调度任务服务
/// </summary>
public class ScheduleJobService : IScheduleJobService
{
}
