// Stand-in for the maker's shared library Valrelio.Serilog (no registry serves it): a PostgreSQL sink,
// the request log enricher and the request buffering middleware.
using Dapper;

using Microsoft.AspNetCore.Http;

using Npgsql;

using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

using Valrelio.Serilog.Config;

namespace Valrelio.Serilog.Config
{
    public class LoggerConfig
    {
        /// <summary>
        ///     写入数据库的日志，为null时不写入
        /// </summary>
        public LogToDatabaseConfig? LogToDatabase { get; set; }
    }

    public class LogToDatabaseConfig
    {
        public string ConnectionString { get; set; } = string.Empty;

        /// <summary>
        ///     日志表(列 Time, Level, Message, Exception)
        /// </summary>
        public string TableName { get; set; } = string.Empty;
    }
}

namespace Valrelio.Serilog.Extensions
{
    public static class LoggerConfigurationExtensions
    {
        /// <summary>
        ///     把每条日志写入数据库的日志表
        /// </summary>
        public static LoggerConfiguration UseDatabaseSinks(this LoggerConfiguration configuration,
                                                           LogToDatabaseConfig config)
        {
            return configuration.WriteTo.Sink(new DatabaseSink(config), new BatchingOptions());
        }
    }

    public class DatabaseSink : IBatchedLogEventSink
    {
        private readonly LogToDatabaseConfig _config;

        public DatabaseSink(LogToDatabaseConfig config)
        {
            _config = config;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            await using NpgsqlConnection connection = new(_config.ConnectionString);

            await connection.ExecuteAsync($"INSERT INTO {_config.TableName} (Time, Level, Message, Exception) VALUES (@Time, @Level, @Message, @Exception)",
                                          batch.Select(e => new
                                                            {
                                                                Time      = e.Timestamp.UtcDateTime,
                                                                Level     = e.Level.ToString(),
                                                                Message   = e.RenderMessage(),
                                                                Exception = e.Exception?.ToString()
                                                            }));
        }
    }
}

namespace Valrelio.Serilog.Enricher
{
    public static class LogEnricher
    {
        /// <summary>
        ///     请求日志附加主机、协议与客户端地址
        /// </summary>
        public static void EnrichFromRequest(IDiagnosticContext diagnosticContext, HttpContext httpContext)
        {
            diagnosticContext.Set("RequestHost", httpContext.Request.Host.Value);
            diagnosticContext.Set("RequestScheme", httpContext.Request.Scheme);
            diagnosticContext.Set("RemoteIpAddress", httpContext.Connection.RemoteIpAddress?.ToString());
        }
    }
}

namespace Valrelio.Serilog.Middleware
{
    /// <summary>
    ///     允许多次读取请求体
    /// </summary>
    public class EnableRequestBufferMiddleware
    {
        private readonly RequestDelegate _next;

        public EnableRequestBufferMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task InvokeAsync(HttpContext context)
        {
            context.Request.EnableBuffering();

            return _next(context);
        }
    }
}
