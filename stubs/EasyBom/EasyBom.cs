// Stand-in for the maker's shared library EasyBom.DataCenter (no registry serves it).
using EasyBom.DataCenter.Model.Config;

using Microsoft.Extensions.DependencyInjection;

namespace EasyBom.DataCenter.Model.Config
{
    public class EasyBomConfig
    {
        public string BaseUrl { get; set; } = string.Empty;
    }
}

namespace EasyBom.DataCenter.HttpApi.IApi
{
    public interface IPriceApi
    {
    }

    public interface IProductApi
    {
    }

    public interface ISearchPageApi
    {
    }

    public interface IDetailsPageApi
    {
    }
}

namespace EasyBom.DataCenter.HttpApi.Extensions
{
    public static class EasyBomExtensions
    {
        /// <summary>
        ///     注册公共HttpClient(名为EasyBom)
        /// </summary>
        public static IServiceCollection AddEasyBomCommonHttpApi(this IServiceCollection services, EasyBomConfig config)
        {
            services.AddHttpClient("EasyBom", client => client.BaseAddress = new Uri(config.BaseUrl));

            return services;
        }

        /// <summary>
        ///     注册接口TApi的HttpClient(以接口名命名)
        /// </summary>
        public static IServiceCollection AddEasyBomHttpApi<TApi>(this IServiceCollection services, EasyBomConfig config)
        {
            services.AddHttpClient(typeof(TApi).Name, client => client.BaseAddress = new Uri(config.BaseUrl));

            return services;
        }
    }
}
