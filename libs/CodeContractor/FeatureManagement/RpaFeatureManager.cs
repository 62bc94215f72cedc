namespace CodeContractor.FeatureManagement;

/// <summary>
/// Feature flags with a fixed set of enabled features. Default takes them from the environment
/// variable RPA_FEATURES (names separated by commas, semicolons or spaces, e.g.
/// "use_vnc,WebHostConnection"); a flag not named there is off.
/// </summary>
public class RpaFeatureManager : IRpaFeatureManager
{
    public const string EnvironmentVariable = "RPA_FEATURES";

    private static readonly Lazy<RpaFeatureManager> _default =
        new(() => new RpaFeatureManager(Parse(Environment.GetEnvironmentVariable(EnvironmentVariable))));

    private readonly HashSet<Features> _enabled;

    private RpaFeatureManager(IEnumerable<Features> enabledFeatures)
    {
        _enabled = new HashSet<Features>(enabledFeatures);
    }

    public static IRpaFeatureManager Default => _default.Value;

    public static bool IsEnabled(Features feature) => Default.IsEnabled(feature);

    bool EVVIVIO.FeatureFlags.IFeatureManager<Features>.IsEnabled(Features feature) => _enabled.Contains(feature);

    /// <summary>Unknown names are ignored.</summary>
    private static IEnumerable<Features> Parse(string? names)
    {
        if (string.IsNullOrWhiteSpace(names))
        {
            yield break;
        }

        foreach (var name in names.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.TryParse<Features>(name, ignoreCase: true, out var feature))
            {
                yield return feature;
            }
        }
    }
}
