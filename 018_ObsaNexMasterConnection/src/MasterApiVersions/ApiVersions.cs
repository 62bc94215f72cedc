namespace MasterApiVersions;

/// <summary>
/// The lowest Master server version each client works with.
/// </summary>
public static class ApiVersions
{
    public static Version Runner { get; } = new(1, 0);
}
