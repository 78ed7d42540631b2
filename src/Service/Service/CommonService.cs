using Valrelio.ScheduledTaskSystem.Service.IService;

namespace Valrelio.ScheduledTaskSystem.Service.Service;

/// <summary>
///     公共服务
/// </summary>
public class CommonService : ICommonService
{
}
