/*
 * Registers FeatureService as a singleton, so every resolve of IFeatureService shares one instance
 * and its one flag client.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ObbeNor.FeatureServices
{
    public static class FeatureServiceCollectionExtensions
    {
        public static IServiceCollection AddFeatureServices(this IServiceCollection services)
        {
            return services.AddSingleton<IFeatureService, FeatureService>();
        }
    }
}
