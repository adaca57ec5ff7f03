using OpenFeature;

namespace ObbeNor.FeatureServices
{
    /// <summary>
    /// Looks each flag up through the feature-flag API, so it answers from the provider set there at the
    /// time of the call. A flag that the provider does not hold is off.
    /// </summary>
    public class FeatureService : IFeatureService
    {
        private readonly FeatureClient _client = Api.Instance.GetClient();

        public bool IsEnabled(AppFeature feature)
        {
            return _client.GetBooleanValueAsync(feature.ToString(), false).GetAwaiter().GetResult();
        }
    }
}
