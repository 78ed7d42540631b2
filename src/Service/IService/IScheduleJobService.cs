namespace Valrelio.ScheduledTaskSystem.Service.IService;

/// <summary>
///     调度任务服务
/// </summary>
public interface IScheduleJobService
{
}
