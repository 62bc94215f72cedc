namespace VALVINOR.Engine;

/// <summary>
/// Marker for the host settings that describe how the running step is highlighted while debugging.
/// The Studio registers its settings object under this interface.
/// </summary>
public interface IDebugHighliteInfo
{
}
