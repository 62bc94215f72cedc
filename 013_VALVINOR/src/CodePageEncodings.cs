using System.Text;

namespace VALVINOR;

/// <summary>
/// Code page encodings that .NET gives only through the code pages provider.
/// </summary>
public static class CodePageEncodings
{
    static CodePageEncodings()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// The DOS Cyrillic code page, used by zip archives made on Russian Windows.
    /// </summary>
    public static Encoding CP866 => Encoding.GetEncoding(866);
}
