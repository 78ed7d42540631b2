/*
 * Starts the scheduled task web host: a bootstrap Serilog logger is created first, then the
 * builder registers JSON options, SqlSugar databases, HangFire backed by the "ScheduledTask"
 * connection, Swagger, Elasticsearch, option sections, keyed SFTP clients, EasyBom and LarkErp
 * HTTP APIs, Mapster, the HangFire scheduler service, CORS and an Autofac module. The built app
 * then wires middleware in a fixed order and runs until shutdown. Several sections are read
 * eagerly at startup, so a missing or malformed section throws during configuration. That
 * exception is caught at the end, logged through the bootstrap logger, and the host never starts.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;

using Common;
using Common.Database.SqlSugar;
using Common.Extension;
using Common.JsonConverters;
using Common.Mapster;

using Hangfire;

using Valrelio.ElasticSearch.Model.Config;
using Valrelio.ElasticSearch.Nest.Extensions;
using Valrelio.HangFire.Service;
using Valrelio.HangFire.Service.HostedService;
using Valrelio.HangFire.ServiceCollectionExtensions;
using Valrelio.Scheduler;
using Valrelio.ScheduledTaskSystem.Model.Config;
using Valrelio.ScheduledTaskSystem.Repository;
using Valrelio.ScheduledTaskSystem.Repository.IRepository;
using Valrelio.ScheduledTaskSystem.Repository.Repository;
using Valrelio.Serilog.Config;
using Valrelio.Serilog.Enricher;
using Valrelio.Serilog.Extensions;
using Valrelio.Serilog.Middleware;
using Valrelio.Swagger;

using LarkErp.HttpApi.Config;
using LarkErp.HttpApi.Extensions;

using Microsoft.Extensions.FileProviders;

using Model.Config;

using Renci.SshNet;

using EasyBom.DataCenter.HttpApi.Extensions;
using EasyBom.DataCenter.HttpApi.IApi;
using EasyBom.DataCenter.Model.Config;

using Serilog;

using SqlSugar;

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using JsonOptions = Microsoft.AspNetCore.Mvc.JsonOptions;

namespace Valrelio.ScheduledTaskSystem.Application;

public class Program
{
    public static void Main(string[] args)
    {
        // The bootstrap logger covers startup and the final catch block. The console sink prints
        // short times, while the file sink is wrapped in Async, rolls to a new file each day, caps
        // each file at 1024*1024*1024 = 1,073,741,824 bytes, and keeps at most 31 files.
        Log.Logger = new LoggerConfiguration()
                     .MinimumLevel
                     .Information()
                     .MinimumLevel
                     .Override("Microsoft.AspNetCore",
                               global::Serilog.Events.LogEventLevel.Warning)
                     .Enrich
                     .FromLogContext()
                     .WriteTo
                     .Console(outputTemplate:
                              "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                     .WriteTo
                     .Async(cfg =>
                                cfg.File("logs/log-.txt",
                                         outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u4}] {Message:lj}{NewLine}{Exception}",
                                         rollingInterval: RollingInterval.Day,
                                         fileSizeLimitBytes: 1024 * 1024 * 1024,
                                         retainedFileCountLimit: 31))
                     .CreateBootstrapLogger();
        try
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            builder.Services.AddControllers()
                   .AddJsonOptions(options =>
                                   {
                                       // These settings apply to both reading and writing
                                       // controller JSON. Trailing commas and any casing of
                                       // property names are accepted on input; output is camelCase
                                       // and omits null properties. DateTime values and nullable
                                       // DateTime values use the "yyyy-MM-dd HH:mm:ss" format in
                                       // both directions.
                                       options.JsonSerializerOptions
                                              .AllowTrailingCommas
                                           = true;
                                       // 设置序列化跳过空值
                                       options.JsonSerializerOptions
                                              .DefaultIgnoreCondition
                                           = JsonIgnoreCondition
                                              .WhenWritingNull;
                                       // 忽略大小写
                                       options.JsonSerializerOptions
                                              .PropertyNameCaseInsensitive
                                           = true;
                                       // 设置命名策略为驼峰命名(解决Json序列化首字母变小写)
                                       options.JsonSerializerOptions
                                              .PropertyNamingPolicy
                                           = JsonNamingPolicy.CamelCase;
                                       // 设置序列化&反序列化的编码器
                                       options.JsonSerializerOptions
                                              .Encoder
                                           = JavaScriptEncoder
                                              .UnsafeRelaxedJsonEscaping;
                                       // 时间类型转换规则(序列化和反序列化都生效)
                                       options.JsonSerializerOptions
                                              .Converters
                                              .Add(new DateTimeConverter(format:
                                                                         "yyyy-MM-dd HH:mm:ss"));
                                       // 时间类型转换规则(序列化和反序列化都生效)
                                       options.JsonSerializerOptions
                                              .Converters
                                              .Add(new NullableDateTimeConverter(
                                                    format:
                                                    "yyyy-MM-dd HH:mm:ss"));
                                   });
            builder.Services.AddHttpContextAccessor();
            #region Database

            var databaseSection
                = builder.Configuration.GetSection("DatabaseConnection");

            // Get returns null when the section is absent, and that list is used again below to
            // find the HangFire connection.
            List<DatabaseConnection> databaseConfigs
                = databaseSection.Get<List<DatabaseConnection>>();
            builder.Services.AddSqlSugar(configs: databaseConfigs);
            // The open generic registration gives one singleton repository per entity type T,
            // created on first request for IBaseRepository<T>.
            builder.Services.AddSingleton(typeof(IBaseRepository<>),
                                          typeof(BaseRepository<>));
            // The factory runs on first resolution, not here, so it only needs ISqlSugarClient to
            // be registered somewhere in the container by then. The resulting StoreDbContext is a
            // singleton sharing that client for the app's lifetime.
            builder.Services.AddSingleton(s =>
                                          {
                                              ISqlSugarClient
                                                  sqlSugarClient
                                                  = s.GetRequiredService<ISqlSugarClient>();

                                              return new StoreDbContext(
                                                   sqlSugarClient);
                                          });

            #endregion

            #region HangFire

            // HangFire storage uses the connection whose DbName is exactly "ScheduledTask". If no
            // entry matches, FirstOrDefault returns null, reading ConnectionString throws a
            // NullReferenceException despite the ! operator, and startup ends in the catch block
            // below.
            builder.Services.AddHangFireClient(connectionString: databaseConfigs.FirstOrDefault(db => db.DbName == "ScheduledTask")!.ConnectionString);
            builder.Services.AddHangFireService();

            #endregion

            #region Swagger

            // Binding into a fresh instance keeps its default values when the Swagger section is
            // missing, unlike the Get calls elsewhere in this method, which return null in that
            // case.
            SwaggerConfig swaggerConfig = new();

            builder.Configuration.GetSection("Swagger")
                   .Bind(swaggerConfig);
            builder.Services.AddSwagger(config: swaggerConfig);

            #endregion

            #region ElasticSearch

            ElasticSearchConfig elasticSearchConfig
                = builder.Configuration.GetSection("ElasticSearchConfig")
                         .Get<ElasticSearchConfig>();
            builder.Services.AddElasticSearchNest(config: elasticSearchConfig);

            #endregion

            #region Serilog

            LoggerConfig serilogConfig
                = builder.Configuration.GetSection("LoggerConfig")
                         .Get<LoggerConfig>();

            builder.Services.AddSerilog((serviceProvider, configureLogger) =>
                                        {
                                            configureLogger.Enrich
                                                           .FromLogContext()
                                                           .ReadFrom
                                                           .Configuration(
                                                                builder.Configuration);

                                            if (serilogConfig.LogToDatabase
                                             != null)
                                            {
                                                configureLogger
                                                   .UseDatabaseSinks(serilogConfig
                                                                    .LogToDatabase);
                                            }
                                        }
                                       );

            #endregion

            #region 通过IOptions<T>获取

            // Configure only records where to bind from; the sections are read when an IOptions of
            // that type is first resolved, so consumers get defaults or empty lists if a section
            // is absent.
            builder.Services
                   .Configure<BingSubmissionConfig>(builder.Configuration
                                                           .GetSection("BingSubmission"));

            builder.Services
                   .Configure<CopyCrawlerConfig>(builder.Configuration
                                                        .GetSection("CopyCrawler"));

            builder.Services.Configure<List<SFTPConfig>>(builder.Configuration
                                                                .GetSection("SFTP"));

            builder.Services.Configure<SiteMapConfig>(builder.Configuration
                                                             .GetSection("SiteMap"));

            builder.Services
                   .Configure<List<DingtalkRobot>>(builder.Configuration
                                                          .GetSection("DingtalkRobot"));

            #endregion

            #region SFTP客户端配置

            // Unlike the options registration above, this list is read eagerly because the clients
            // are built now. A missing SFTP section yields null and ForEach throws, stopping
            // startup.
            List<SFTPConfig> sftpConfigs
                = builder.Configuration.GetSection("SFTP")
                         .Get<List<SFTPConfig>>();
            // Each entry's KeyFilePath is resolved inside the SSH folder under the application
            // base directory. A path the provider cannot map to a physical file there makes
            // File.Open fail, which aborts startup.
            sftpConfigs.ForEach(item =>
                                {
                                    string sshPath
                                        = Path.Combine(AppDomain.CurrentDomain
                                                        .BaseDirectory,
                                                       "SSH");
                                    PhysicalFileProvider provider
                                        = new(sshPath);
                                    string
                                        path
                                        = provider.GetFileInfo(item.KeyFilePath)
                                                  .PhysicalPath;

                                    using FileStream
                                        stream
                                        = File.Open(path,
                                                    FileMode.Open,
                                                    FileAccess.Read,
                                                    FileShare.Read);

                                    using PrivateKeyFile file = new(stream, "");

                                    // One client per entry is registered under its Platform value
                                    // as the key, for consumers that ask for a keyed SftpClient.
                                    // Constructing SftpClient does not open a connection. If two
                                    // entries share a Platform, a single keyed resolution returns
                                    // the last one registered.
                                    builder.Services.AddKeyedSingleton(
                                         item.Platform,
                                         new SftpClient(item.Host,
                                                        item.Port,
                                                        item.UserName,
                                                        file));
                                });

            #endregion

            #region EasyBom

            // The EasyBom settings are used twice: bound eagerly here to build the HTTP clients,
            // and registered below as options for code that injects IOptions<EasyBomConfig>.
            EasyBomConfig easyBomConfig
                = builder.Configuration.GetSection("EasyBom")
                         .Get<EasyBomConfig>();

            builder.Services.Configure<EasyBomConfig>(builder.Configuration
                                                             .GetSection(
                                                                  "EasyBom"));
            // A common registration comes first, then one typed client for each API interface, all
            // sharing the same configuration object.
            builder.Services.AddEasyBomCommonHttpApi(easyBomConfig);
            builder.Services.AddEasyBomHttpApi<IPriceApi>(easyBomConfig);
            builder.Services.AddEasyBomHttpApi<IProductApi>(easyBomConfig);
            builder.Services.AddEasyBomHttpApi<ISearchPageApi>(easyBomConfig);
            builder.Services.AddEasyBomHttpApi<IDetailsPageApi>(easyBomConfig);

            #endregion

            #region LarkErp

            LarkErpConfig larkErpConfig
                = builder.Configuration.GetSection("LarkErp")
                         .Get<LarkErpConfig>();

            // The LarkErp section is bound eagerly; if it is absent, null is passed to the
            // registration.
            builder.Services.AddLarkErpHttpApi(larkErpConfig);

            #endregion

            #region Mapster

            // Mapping rules are discovered by scanning the assembly that contains MapperRegister.
            builder.Services.AddMapster(typeof(MapperRegister).Assembly);

            #endregion

            #region ScheduledTask

            // RecurringJobManager is registered as its concrete type, so only consumers asking for
            // that class get this singleton.
            builder.Services.AddSingleton<RecurringJobManager>();

            builder.Services.AddHostedService<HangFireHostedService>();

            // This transient binding is the ISchedulerService the controller depends on, so each
            // controller instance gets its own HangFireSchedulerService.
            builder.Services.AddTransient<ISchedulerService,
                    HangFireSchedulerService>();

            #endregion

            builder.Services.AddCors(options =>
                                     {
                                         options.AddPolicy("allowAll", config =>
                                             {
                                                 config.AllowAnyMethod();
                                                 config.AllowAnyHeader();
                                                 config.AllowAnyOrigin();
                                             }
                                         );
                                     });

            // Autofac builds the final container: it first takes everything in builder.Services,
            // then the AutofacManager module. For a service registered in both, a single
            // resolution gets the module's registration, because Autofac's last registration wins.
            builder.Host.UseServiceProviderFactory(new
                                                       AutofacServiceProviderFactory())
                   .ConfigureContainer<ContainerBuilder>(config =>
                                                         {
                                                             config
                                                                .RegisterModule(new
                                                                     AutofacManager());
                                                         }
                                                        );

            WebApplication
                app
                = builder
                   .Build();

            // Middleware runs in the order it is added. Swagger comes first, and the buffering
            // middleware runs before request logging so that the logging enricher sees requests it
            // has already passed through.
            app.UseSwaggerService();

            app.UseMiddleware<EnableRequestBufferMiddleware>();

            // Serilog writes one summary event per request. EnrichDiagnosticContext is called for
            // each request to add request details to that event.
            app.UseSerilogRequestLogging(options =>
                             {
                                 options.EnrichDiagnosticContext =
                                     LogEnricher.EnrichFromRequest;
                             }
                            );

            app.UseHttpsRedirection();
            // CORS must come before authorization and endpoint mapping so that preflight requests
            // are answered by the policy before reaching controllers.
            app.UseCors("allowAll");

            app.UseAuthorization();
            app.UseHangFire();

            // Attribute routes from the controllers are mapped here, which makes the
            // ApiBaseController route prefix api/[controller] effective.
            app.MapControllers();

            // Run blocks until the host shuts down, so the finally block runs only after shutdown
            // or after a startup failure.
            app.Run();
        } catch (Exception ex)
        {
            // Any exception thrown while configuring, building or running the host ends here and
            // is logged through the bootstrap logger.
            Log.Error(ex, ex.Message);
        }
        finally
        {
            // Flushing is needed because the file sink is asynchronous; without it, buffered
            // events such as the error above may never reach disk.
            Log.CloseAndFlush();
        }
    }
}
