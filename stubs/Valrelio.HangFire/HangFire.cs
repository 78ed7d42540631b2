// Stand-in for the maker's shared libraries Valrelio.Scheduler and Valrelio.HangFire (no registry serves them),
// handing the work on to Hangfire with PostgreSQL storage.
using System.Text.Json;

using Hangfire;
using Hangfire.PostgreSql;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Valrelio.HangFire.Service;

namespace Valrelio.Scheduler
{
    /// <summary>
    ///     周期性任务调度
    /// </summary>
    public interface ISchedulerService
    {
        /// <summary>
        ///     添加或更新周期性任务
        /// </summary>
        Task<bool?> AddOrUpdateJob(string jobName, string cronExpression, object? data);

        /// <summary>
        ///     立即执行周期性任务，返回后台任务Id，任务不存在时为null
        /// </summary>
        Task<string?> TriggerJob(string jobName);

        /// <summary>
        ///     删除周期性任务(不存在时忽略)
        /// </summary>
        Task RemoveJobIfExists(string jobName);
    }
}

namespace Valrelio.HangFire.Service
{
    /// <summary>
    ///     HangFire执行的任务：记录任务名称与数据
    /// </summary>
    public class HangFireJob
    {
        private readonly ILogger<HangFireJob> _logger;

        public HangFireJob(ILogger<HangFireJob> logger)
        {
            _logger = logger;
        }

        public void Execute(string jobName, string? data)
        {
            _logger.LogInformation("执行周期性任务 {JobName:l}，数据：{Data:l}", jobName, data);
        }
    }

    /// <summary>
    ///     基于HangFire RecurringJobManager的任务调度
    /// </summary>
    public class HangFireSchedulerService : Scheduler.ISchedulerService
    {
        private readonly RecurringJobManager _recurringJobManager;

        public HangFireSchedulerService(RecurringJobManager recurringJobManager)
        {
            _recurringJobManager = recurringJobManager;
        }

        public Task<bool?> AddOrUpdateJob(string jobName, string cronExpression, object? data)
        {
            // 数据以JSON保存，任务执行时原样记录
            string? json = data == null ? null : JsonSerializer.Serialize(data);

            _recurringJobManager.AddOrUpdate<HangFireJob>(jobName, job => job.Execute(jobName, json), cronExpression);

            return Task.FromResult<bool?>(true);
        }

        public Task<string?> TriggerJob(string jobName)
        {
            return Task.FromResult<string?>(_recurringJobManager.TriggerJob(jobName));
        }

        public Task RemoveJobIfExists(string jobName)
        {
            _recurringJobManager.RemoveIfExists(jobName);

            return Task.CompletedTask;
        }
    }
}

namespace Valrelio.HangFire.Service.HostedService
{
    /// <summary>
    ///     随主机运行HangFire任务服务器
    /// </summary>
    public class HangFireHostedService : IHostedService, IDisposable
    {
        private readonly JobStorage _storage;
        private readonly JobActivator _activator;
        private BackgroundJobServer? _server;

        public HangFireHostedService(JobStorage storage, JobActivator activator)
        {
            _storage   = storage;
            _activator = activator;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _server = new BackgroundJobServer(new BackgroundJobServerOptions { Activator = _activator }, _storage);

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _server?.SendStop();

            return _server?.WaitForShutdownAsync(cancellationToken) ?? Task.CompletedTask;
        }

        public void Dispose()
        {
            _server?.Dispose();
        }
    }
}

namespace Valrelio.HangFire.ServiceCollectionExtensions
{
    public static class HangFireServiceCollectionExtensions
    {
        /// <summary>
        ///     HangFire客户端(PostgreSQL存储)
        /// </summary>
        public static IServiceCollection AddHangFireClient(this IServiceCollection services, string connectionString)
        {
            return services.AddHangfire(config => config.UsePostgreSqlStorage(
                                             options => options.UseNpgsqlConnection(connectionString),
                                             new PostgreSqlStorageOptions { EnableLongPolling = true }));
        }

        /// <summary>
        ///     注册任务类
        /// </summary>
        public static IServiceCollection AddHangFireService(this IServiceCollection services)
        {
            return services.AddTransient<HangFireJob>();
        }

        /// <summary>
        ///     HangFire仪表盘(/hangfire)
        /// </summary>
        public static IApplicationBuilder UseHangFire(this IApplicationBuilder app)
        {
            return app.UseHangfireDashboard("/hangfire");
        }
    }
}
