namespace Valrelio.ScheduledTaskSystem.Model.Config;

/// <summary>
///     站点地图配置
/// </summary>
public class SiteMapConfig
{
}
