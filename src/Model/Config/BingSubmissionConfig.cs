namespace Valrelio.ScheduledTaskSystem.Model.Config;

/// <summary>
///     必应提交配置
/// </summary>
public class BingSubmissionConfig
{
}
