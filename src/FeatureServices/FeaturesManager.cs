namespace ObbeNor.FeatureServices
{
    /// <summary>
    /// Static access to the feature service for the code that the service provider does not build. The
    /// application initializes it at start.
    /// </summary>
    public static class FeaturesManager
    {
        private static IFeatureService _featureService;

        public static void Initialize(IFeatureService featureService)
        {
            _featureService = featureService;
        }

        public static bool IsEnabled(AppFeature feature)
        {
            return _featureService.IsEnabled(feature);
        }
    }
}
