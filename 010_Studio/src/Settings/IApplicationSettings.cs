namespace Studio.Settings;

/// <summary>
/// The Studio's settings as the services see them; <see cref="ApplicationSettings"/> is the one instance.
/// </summary>
public interface IApplicationSettings
{
}
