/*
 * Integration tests that start the app in memory through one shared WebApplicationFactory and run
 * against the PostgreSQL database named by the first configured connection string. One test takes
 * a task job through add, run and remove, then checks the 404 that follows, and confirms the run
 * by finding the job's log line in the Logs table. The other tests check that unknown jobs are
 * refused, that the database log sink stores level and exception, that the app's JSON options
 * write DateTime and DateTime? in one fixed pattern, and that Swagger tags and summarizes the
 * three endpoints.
 */
using System.Net;
using System.Text;
using System.Text.Json;

using Dapper;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Npgsql;

using Serilog;
using Serilog.Core;

using Valrelio.ScheduledTaskSystem.Application;
using Valrelio.Serilog.Config;
using Valrelio.Serilog.Extensions;

using Xunit;

namespace Valrelio.ScheduledTaskSystem.Tests;

/// <summary>
///     在.ci/run启动的PostgreSQL上测试服务
/// </summary>
public class ScheduledTaskTests : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Relative with no leading slash, so it joins the factory client's base address; the Swagger
    /// test adds a leading slash to form the path keys.
    /// </summary>
    private const string Url = "api/ScheduledTask/";
    private readonly WebApplicationFactory<Program> _factory;
    private readonly string _connectionString;

    public ScheduledTaskTests(WebApplicationFactory<Program> factory)
    {
        _factory          = factory;
        _connectionString = factory.Services.GetRequiredService<IConfiguration>()["DatabaseConnection:0:ConnectionString"]!;
    }

    [Fact]
    public async Task JobIsAddedRunAndRemoved()
    {
        // The N format gives 32 hex digits with no hyphens; a fresh name on each run keeps this
        // run apart from TaskJob rows and log lines that earlier runs left behind.
        string jobName = $"test-{Guid.NewGuid():N}";
        await using NpgsqlConnection connection = new(_connectionString);
        // The row must exist first because unknown names are refused. The cron fires only at 00:00
        // on 1 January, so the run checked below comes from RunJob.
        await connection.ExecuteAsync("INSERT INTO TaskJob (JobName, CronExpression) VALUES (@jobName, '0 0 1 1 *')",
                                      new { jobName });
        HttpClient client = _factory.CreateClient();

        Assert.Equal(HttpStatusCode.NoContent,
                     (await client.PostAsync(Url + "AddOrUpdateJob/" + jobName,
                                             new StringContent("{\"site\":\"a\",\"count\":2}", Encoding.UTF8, "application/json"))).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync(Url + "RunJob/" + jobName, null)).StatusCode);
        // 任务在本进程执行，日志写入日志表
        bool ran = false;
        // The job runs in the background and log lines reach the table in batches, so this polls
        // up to 40 times at 500 ms intervals, about 20 seconds in all.
        for (int i = 0; i < 40 && !ran; i++)
        {
            await Task.Delay(500);
            // Doubled braces are literal, so the pattern ends with the request body exactly as
            // sent; the data must come back as compact JSON with the same key order to match.
            ran = await connection.ExecuteScalarAsync<bool>("SELECT EXISTS (SELECT 1 FROM Logs WHERE Message LIKE @text)",
                                                            new { text = $"%{jobName}，数据：{{\"site\":\"a\",\"count\":2}}" });
        }
        Assert.True(ran);
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync(Url + "RemoveJob/" + jobName)).StatusCode);
        // After removal the same name must give 404 instead of starting another background job.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync(Url + "RunJob/" + jobName, null)).StatusCode);
    }

    [Fact]
    public async Task UnknownJobIsRefused()
    {
        HttpResponseMessage response = await _factory.CreateClient().PostAsync(Url + "AddOrUpdateJob/no-such-job", null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("无法添加或更新该周期性任务！", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DatabaseSinkWritesEachEvent()
    {
        string message = $"sink-{Guid.NewGuid():N}";
        // Disposing the logger flushes the batching sink, so the row is written before the query
        // below reads it.
        using (Logger logger = new LoggerConfiguration()
                              .UseDatabaseSinks(new LogToDatabaseConfig { ConnectionString = _connectionString, TableName = "Logs" })
                              .CreateLogger())
        {
            logger.Error(new InvalidOperationException("boom"), message);
        }

        await using NpgsqlConnection connection = new(_connectionString);
        (string Level, string Exception) row = await connection.QuerySingleAsync<(string, string)>(
             "SELECT Level, Exception FROM Logs WHERE Message = @message AND Time > now() - interval '1 minute'",
             new { message });
        Assert.Equal("Error", row.Level);
        Assert.Contains("boom", row.Exception);
    }

    [Fact]
    public void DateTimeConvertersUseTheFormat()
    {
        // Reads the MVC JSON options the app registered, so these are the converters the app
        // itself uses.
        JsonSerializerOptions options = _factory.Services.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions;
        DateTime time = new(2026, 12, 15, 8, 30, 5);

        Assert.Equal("\"2026-12-15 08:30:05\"", JsonSerializer.Serialize(time, options));
        Assert.Equal(time, JsonSerializer.Deserialize<DateTime>("\"2026-12-15 08:30:05\"", options));
        Assert.Equal("\"2026-12-15 08:30:05\"", JsonSerializer.Serialize<DateTime?>(time, options));
        Assert.Equal(time, JsonSerializer.Deserialize<DateTime?>("\"2026-12-15 08:30:05\"", options));
        // Null passes through as JSON null in both directions without touching the date format.
        Assert.Equal("null", JsonSerializer.Serialize<DateTime?>(null, options));
        Assert.Null(JsonSerializer.Deserialize<DateTime?>("null", options));
    }

    [Fact]
    public async Task SwaggerListsTheOperations()
    {
        JsonElement paths = JsonDocument.Parse(await _factory.CreateClient().GetStringAsync("swagger/v1/swagger.json"))
                                        .RootElement.GetProperty("paths");

        foreach (string action in new[] { "AddOrUpdateJob", "RunJob", "RemoveJob" })
        {
            // Doubled braces give the literal route segment {jobName}; Single requires exactly one
            // HTTP method under each path.
            JsonElement operation = paths.GetProperty($"/{Url}{action}/{{jobName}}").EnumerateObject().Single().Value;
            Assert.Equal("任务调度", operation.GetProperty("tags")[0].GetString());
        }
        Assert.Equal("执行已存在的周期性任务", paths.GetProperty($"/{Url}RunJob/{{jobName}}").GetProperty("post").GetProperty("summary").GetString());
    }
}
