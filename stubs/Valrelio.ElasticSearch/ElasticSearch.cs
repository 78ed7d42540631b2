// Stand-in for the maker's shared library Valrelio.ElasticSearch (no registry serves it), over NEST.
using Microsoft.Extensions.DependencyInjection;

using Nest;

using Valrelio.ElasticSearch.Model.Config;

namespace Valrelio.ElasticSearch.Model.Config
{
    public class ElasticSearchConfig
    {
        public string Url { get; set; } = string.Empty;
    }
}

namespace Valrelio.ElasticSearch.Nest.Extensions
{
    public static class ElasticSearchExtensions
    {
        /// <summary>
        ///     注册IElasticClient(使用时才连接)
        /// </summary>
        public static IServiceCollection AddElasticSearchNest(this IServiceCollection services, ElasticSearchConfig config)
        {
            return services.AddSingleton<IElasticClient>(new ElasticClient(new ConnectionSettings(new Uri(config.Url))));
        }
    }
}
