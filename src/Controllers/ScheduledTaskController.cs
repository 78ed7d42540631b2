/*
 * Exposes HTTP endpoints under api/ScheduledTask that add or update, trigger and remove recurring
 * jobs by name. Adding first looks the job up through the task job service to get its cron
 * expression, then passes the name, that cron and the optional data to the scheduler service.
 * Running and removing go straight to the scheduler service. Results are mapped to 204, 400, 404
 * or 500 responses, and only RunJob lets exceptions propagate.
 */
using Valrelio.Scheduler;
using Valrelio.ScheduledTaskSystem.Model.Entity.ScheduledTask;
using Valrelio.ScheduledTaskSystem.Service.IService;

using Common.Extension;

using Microsoft.AspNetCore.Mvc;

using Swashbuckle.AspNetCore.Annotations;

using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Valrelio.ScheduledTaskSystem.Application.Controllers;

/// <summary>
///     任务调度控制器
/// </summary>
[SwaggerTag("任务调度")]
public class ScheduledTaskController : ApiBaseController
{
    private readonly ILogger<ScheduledTaskController> _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IScheduleJobService _scheduleJobService;
    private readonly IUpdateCustomProductService _updateCustomProductService;
    private readonly ISchedulerService _schedulerService;
    private readonly ICommonService _commonService;
    private readonly ITaskJobService _taskJobService;

    public ScheduledTaskController(ILogger<ScheduledTaskController> logger,
                                   IHttpContextAccessor httpContextAccessor,
                                   IScheduleJobService scheduleJobService,
                                   IUpdateCustomProductService
                                       updateCustomProductService,
                                   ISchedulerService schedulerService,
                                   ICommonService commonService,
                                   ITaskJobService taskJobService)
    {
        _logger                   = logger;
        _httpContextAccessor      = httpContextAccessor;
        _scheduleJobService       = scheduleJobService;
        _updateCustomProductService = updateCustomProductService;
        _schedulerService         = schedulerService;
        _commonService            = commonService;
        _taskJobService           = taskJobService;
    }


    /// <summary>
    ///     添加或更新周期性任务
    /// </summary>
    /// <param name="jobName">任务名称</param>
    /// <param name="data">自定义数据</param>
    [HttpPost("[action]/{jobName}")]
    [SwaggerOperation("添加或更新周期性任务")]
    public async Task<ActionResult> AddOrUpdateJob(
        [Required] string           jobName,
        IDictionary<string, object> data = null)
    {
        try
        {
            // The cron expression always comes from the stored TaskJob and never from the request,
            // so only names already defined there can be scheduled; an unknown name returns 400
            // before the scheduler is called.
            TaskJob? taskJob = await _taskJobService.GetTaskJobByName(jobName);

            if (taskJob == null)
            {
                return BadRequest("无法添加或更新该周期性任务！");
            }

            // The result is a nullable bool and only an explicit false counts as failure: both
            // true and null fall through to 204 No Content.
            bool? isSuccess = await _schedulerService.AddOrUpdateJob(
                                                                     jobName,
                                                                     taskJob
                                                                        .CronExpression,
                                                                     data);

            if (isSuccess == false)
            {
                return BadRequest("无法添加或更新该周期性任务！");
            }

            return NoContent();
        }
        catch (Exception)
        {
            // Any exception from either service call ends up here and becomes a bare 500 status
            // with no body.
            return new
                StatusCodeResult(HttpStatusCode.InternalServerError
                                .ToInt());
        }
    }

    /// <summary>
    ///     执行已存在的周期性任务
    /// </summary>
    /// <param name="jobName">任务名称</param>
    [HttpPost("[action]/{jobName}")]
    [SwaggerOperation("执行已存在的周期性任务")]
    public async Task<ActionResult> RunJob([Required] string jobName)
    {
        // A null job id means nothing was triggered and is reported as 404; any non-null id gives
        // 204. Exceptions are not caught in this action, so they reach the framework's own error
        // handling.
        string? jobId = await _schedulerService.TriggerJob(jobName);

        if (jobId == null)
        {
            return NotFound("不存在该任务！");
        }

        return NoContent();
    }

    /// <summary>
    ///     删除周期性任务
    /// </summary>
    /// <param name="jobName">任务编码</param>
    [HttpDelete("[action]/{jobName}")]
    [SwaggerOperation("删除周期性任务")]
    public async Task<ActionResult> RemoveJob([Required] string jobName)
    {
        try
        {
            // The response is 204 whether or not a job by that name existed; only an exception
            // changes it, to 500.
            await _schedulerService.RemoveJobIfExists(jobName);

            return NoContent();
        }
        catch (Exception)
        {
            return new
                StatusCodeResult(HttpStatusCode.InternalServerError
                                .ToInt());
        }
    }

}
