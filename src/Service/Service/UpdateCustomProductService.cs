using Valrelio.ScheduledTaskSystem.Service.IService;

namespace Valrelio.ScheduledTaskSystem.Service.Service;

/// <summary>
///     更新定制产品服务
/// </summary>
public class UpdateCustomProductService : IUpdateCustomProductService
{
}
