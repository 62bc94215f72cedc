namespace Runner.Core.Util;

public static class PathBuilder
{
    /// <summary>
    /// The extensions the icon dialogs offer (without the dot).
    /// </summary>
    public static readonly string[] ImageExtensions = { "png", "jpg", "jpeg", "bmp", "gif" };

    /// <summary>
    /// The extensions of a project file the robot runs.
    /// </summary>
    public static readonly string[] EvvivioProjectExtensions = { "evvivio" };

    /// <summary>
    /// A path shortened for display to at most <paramref name="maxLength"/> characters: "..." and its end.
    /// Null gives an empty string.
    /// </summary>
    public static string BuildDisplayPath(string path, int maxLength)
    {
        if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
        {
            return path ?? string.Empty;
        }

        return "..." + path[^(maxLength - 3)..];
    }
}
