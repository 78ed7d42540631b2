namespace Valrelio.ScheduledTaskSystem.Service.IService;

/// <summary>
///     公共服务
/// </summary>
public interface ICommonService
{
}
