namespace Valrelio.ScheduledTaskSystem.Service.IService;

/// <summary>
///     更新定制产品服务
/// </summary>
public interface IUpdateCustomProductService
{
}
