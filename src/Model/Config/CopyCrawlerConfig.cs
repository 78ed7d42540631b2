namespace Valrelio.ScheduledTaskSystem.Model.Config;

/// <summary>
///     复制爬虫配置
/// </summary>
public class CopyCrawlerConfig
{
}
