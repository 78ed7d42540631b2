namespace Valrelio.ScheduledTaskSystem.Model.Config;

/// <summary>
///     钉钉机器人配置
/// </summary>
public class DingtalkRobot
{
}
