namespace VALVINOR.Engine;

/// <summary>
/// The host settings that describe how the running step is highlighted while debugging: while on, each step of a run
/// is held at least <see cref="HighlitingMilleconds"/> so that the host can show it.
/// The Studio registers its settings object under this interface.
/// </summary>
public interface IDebugHighliteInfo
{
    bool EnableHighliteOnDebug { get; }

    int HighlitingMilleconds { get; }
}
