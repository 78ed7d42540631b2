/*
 * Looks up a periodic task definition by its job name through the generic repository, giving null
 * when no TaskJob row has that name.
 */
using Valrelio.ScheduledTaskSystem.Model.Entity.ScheduledTask;
using Valrelio.ScheduledTaskSystem.Repository.IRepository;
using Valrelio.ScheduledTaskSystem.Service.IService;

namespace Valrelio.ScheduledTaskSystem.Service.Service;

/// <summary>
///     周期性任务服务
/// </summary>
public class TaskJobService : ITaskJobService
{
    private readonly IBaseRepository<TaskJob> _taskJobRepository;

    public TaskJobService(IBaseRepository<TaskJob> taskJobRepository)
    {
        _taskJobRepository = taskJobRepository;
    }

    public Task<TaskJob?> GetTaskJobByName(string jobName)
    {
        // The name is bound as the @jobName parameter rather than spliced into the SQL, so the
        // anonymous object's property name must stay jobName.
        return _taskJobRepository.GetFirstAsync("JobName = @jobName",
                                                new { jobName });
    }
}
