namespace EVVIVIO.FeatureFlags;

/// <summary>
/// Marks code that is used only when the feature flag is on (isEnabled true) or off (false).
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class FeatureAttribute : Attribute
{
    public FeatureAttribute(object feature, bool isEnabled)
    {
        Feature = feature;
        IsEnabled = isEnabled;
    }

    public object Feature { get; }

    public bool IsEnabled { get; }
}
