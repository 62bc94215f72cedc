/*
 * Validation and clean-up helpers for strings. The validators treat null or whitespace as invalid
 * before any other check, and their NotNullWhen attributes let callers use the string as non-null
 * after a true result. Checks against Path's invalid character sets follow the current platform's
 * sets, so the same string can pass on one OS and fail on another.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace VALVINOR.Extensions;

public static class StringExtensions
{
    public static bool ContainsIgnoreCase(
    this string longString,
    string shortString,
    StringComparison comparison = StringComparison.InvariantCultureIgnoreCase)
    {
        return longString.Contains(shortString, comparison);
    }

    public static bool IsValidRegex([NotNullWhen(true)] this string? pattern)
    {
        if (IsNullOrWhitespace(pattern))
        {
            return false;
        }

        // Validity is tested by matching against an empty string, which throws ArgumentException
        // for bad syntax; an unclosed group ( gives false. A whitespace-only pattern has already
        // returned false before this point.
        try
        {
            Regex.IsMatch("", pattern);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static bool IsValidFileSystemPath([NotNullWhen(true)] this string? value)
    {
        // Only looks for characters in the platform's invalid path set; it does not check that the
        // path exists.
        return IsNotNullNorWhitespace(value) && value.IndexOfAny(Path.GetInvalidPathChars()) == -1;
    }

    public static bool IsValidFileSystemName([NotNullWhen(true)] this string? value)
    {
        return IsNotNullNorWhitespace(value) && value.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
    }

    /// <param name="value">An input string.</param>
    /// <param name="replacementChar">A replacement char. Can be <c>null</c>.</param>
    /// <param name="whitespaceToo">Indicates that all whitespace characters should be replaced too.</param>
    /// <returns>A file name with removed <b>or</b> replaced invalid file name characters.</returns>
    [return: NotNullIfNotNull("value")]
    public static string? ReplaceInvalidFileNameChars(
        this string? value,
        char? replacementChar = null,
        bool whitespaceToo = false)
    {
        // Null input returns null and empty input returns an empty string.
        if (IsNullOrEmpty(value))
        {
            return value;
        }

        // Each invalid character, and with whitespaceToo each whitespace character, is replaced
        // when replacementChar is given and dropped otherwise. Example on Windows: a:b c with '_'
        // and whitespaceToo gives a_b_c, and without a replacement it gives abc.
        var invalidFileNameChars = Path.GetInvalidFileNameChars();
        var result = new List<char>(value.Length);

        foreach (var character in value)
        {
            if (Array.IndexOf(invalidFileNameChars, character) == -1 && !(whitespaceToo && char.IsWhiteSpace(character)))
            {
                result.Add(character);
            }
            else if (replacementChar.HasValue)
            {
                result.Add(replacementChar.Value);
            }
        }

        return new string(result.ToArray());
    }

    public static bool IsValidMasterUrl([NotNullWhen(true)] this string? url)
    {
        // Requires an absolute, well-formed https URL with nothing after the host: PathAndQuery
        // must be exactly / and the fragment must be empty. A path such as /api, a query such as
        // ?x=1, a #part or the http scheme makes it false. A host with no trailing slash still
        // passes, because Uri reports its path as /.
        return
            Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
            uri.IsWellFormedOriginalString() &&
            uri?.Scheme == Uri.UriSchemeHttps &&
            uri.PathAndQuery == "/" &&
            IsNullOrEmpty(uri.Fragment);
    }

    public static bool IsNotEmpty(this string text)
    {
        return !IsEmpty(text);
    }

    /// <summary>
    /// Unlike the null-tolerant checks below, this throws NullReferenceException when called on
    /// null.
    /// </summary>
    public static bool IsEmpty(this string text)
    {
        return text.Length == 0;
    }
    public static bool IsNotNullNorEmpty([NotNullWhen(true)] this string? text)
    {
        return !IsNullOrEmpty(text);
    }

    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool IsNotNullNorWhitespace([NotNullWhen(true)] this string? text)
    {
        return !IsNullOrWhitespace(text);
    }

    public static bool IsNullOrWhitespace([NotNullWhen(false)] this string? text)
    {
        return string.IsNullOrWhiteSpace(text);
    }
}
