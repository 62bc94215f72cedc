namespace VALVINOR.Enums;

/// <summary>
/// Format of an activity's icon bytes.
/// </summary>
public enum ImageKind
{
    Bitmap,
    Svg
}
