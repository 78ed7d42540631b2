// Stand-in for the maker's shared library LarkErp.HttpApi (no registry serves it).
using LarkErp.HttpApi.Config;

using Microsoft.Extensions.DependencyInjection;

namespace LarkErp.HttpApi.Config
{
    public class LarkErpConfig
    {
        public string BaseUrl { get; set; } = string.Empty;
    }
}

namespace LarkErp.HttpApi.Extensions
{
    public static class LarkErpExtensions
    {
        /// <summary>
        ///     注册名为LarkErp的HttpClient
        /// </summary>
        public static IServiceCollection AddLarkErpHttpApi(this IServiceCollection services, LarkErpConfig config)
        {
            services.AddHttpClient("LarkErp", client => client.BaseAddress = new Uri(config.BaseUrl));

            return services;
        }
    }
}
