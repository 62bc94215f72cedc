namespace EVVIVIO.FeatureFlags;

/// <summary>
/// Tells whether a feature flag of the enum TFeature is on.
/// </summary>
public interface IFeatureManager<in TFeature> where TFeature : struct, Enum
{
    bool IsEnabled(TFeature feature);
}
