namespace ObbeNor.FeatureServices
{
    /// <summary>
    /// The program's feature flags; each is looked up under its name.
    /// </summary>
    public enum AppFeature
    {
        Junior2Training,
    }
}
