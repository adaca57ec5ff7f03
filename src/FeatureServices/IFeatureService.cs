/*
 * Answers whether a feature flag is on; FeatureService implements it and FeaturesManager forwards
 * to it.
 */
namespace ObbeNor.FeatureServices
{
    public interface IFeatureService
    {
        bool IsEnabled(AppFeature feature);
    }
}
