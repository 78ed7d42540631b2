namespace Valrelio.ScheduledTaskSystem.Model.Entity.ScheduledTask;

/// <summary>
///     周期性任务(表TaskJob)
/// </summary>
public class TaskJob
{
    /// <summary>
    ///     任务名称
    /// </summary>
    public string JobName { get; set; } = string.Empty;

    /// <summary>
    ///     Cron表达式
    /// </summary>
    public string CronExpression { get; set; } = string.Empty;
}
