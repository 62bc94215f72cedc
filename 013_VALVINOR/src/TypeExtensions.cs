using CodeContractor.Helpers;

namespace VALVINOR;

public static class TypeExtensions
{
    /// <summary>
    /// The type as C# writes it, without namespaces (int, List&lt;string&gt;, DateTime?).
    /// </summary>
    public static string Representation(this Type type)
    {
        return TypeHelper.GetRepresentation(type, false);
    }
}
