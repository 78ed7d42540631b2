// Stand-in for the maker's shared library Valrelio.Swagger (no registry serves it), over Swashbuckle.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;

using Swashbuckle.AspNetCore.Annotations;

namespace Valrelio.Swagger;

public class SwaggerConfig
{
    public string Title { get; set; } = string.Empty;

    /// <summary>
    ///     文档版本，也是文档名(/swagger/{Version}/swagger.json)
    /// </summary>
    public string Version { get; set; } = "v1";
}

public static class SwaggerExtensions
{
    public static IServiceCollection AddSwagger(this IServiceCollection services, SwaggerConfig config)
    {
        return services.AddSwaggerGen(options =>
                                      {
                                          options.SwaggerDoc(config.Version,
                                                             new OpenApiInfo { Title = config.Title, Version = config.Version });
                                          options.EnableAnnotations();
                                          // 控制器有SwaggerTag时以其为分组
                                          options.TagActionsBy(api => [api.ActionDescriptor.EndpointMetadata.OfType<SwaggerTagAttribute>().FirstOrDefault()?.Description
                                                                    ?? api.ActionDescriptor.RouteValues["controller"]!]);
                                      });
    }

    /// <summary>
    ///     Swagger文档与界面(/swagger)
    /// </summary>
    public static IApplicationBuilder UseSwaggerService(this IApplicationBuilder app)
    {
        return app.UseSwagger().UseSwaggerUI();
    }
}
