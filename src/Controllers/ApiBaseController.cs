using Microsoft.AspNetCore.Mvc;

namespace Valrelio.ScheduledTaskSystem.Application.Controllers;

/// <summary>
///     公共Api控制器类
/// </summary>
[Route("api/[controller]")]
[ApiController]
public class ApiBaseController : ControllerBase
{
}
