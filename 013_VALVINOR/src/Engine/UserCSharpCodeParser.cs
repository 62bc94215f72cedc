using System.Text.RegularExpressions;

namespace VALVINOR.Engine;

/// <summary>
/// Splits the user's C# code into the namespaces it imports with "~Name.Space;" lines and the code
/// left once those lines are removed.
/// </summary>
public static class UserCSharpCodeParser
{
    private static readonly Regex FindNamespaces = new Regex(@"(?<=;|^)\s*~[^\s]+?;", RegexOptions.Multiline);

    public sealed class ParseResult
    {
        internal ParseResult(string trimmedCSharpCode, IReadOnlyList<string> importedNamespaces)
        {
            TrimmedCSharpCode = trimmedCSharpCode;
            ImportedNamespaces = importedNamespaces;
        }

        public string TrimmedCSharpCode { get; }

        public IReadOnlyList<string> ImportedNamespaces { get; }
    }

    public static ParseResult Parse(string? code)
    {
        code ??= string.Empty;
        var namespaces = new List<string>();
        foreach (Match match in FindNamespaces.Matches(code))
        {
            var ns = match.Value.Trim().TrimStart('~').TrimEnd(';').Trim();
            if (ns.Length > 0 && !namespaces.Contains(ns))
            {
                namespaces.Add(ns);
            }
        }

        return new ParseResult(FindNamespaces.Replace(code, string.Empty).Trim(), namespaces);
    }
}
