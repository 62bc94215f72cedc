/*
 * Filters a node's attributes to those whose Name is in the given set, and yields an empty
 * sequence when Attributes is null. The params overload casts its array so that it calls the
 * collection overload instead of itself.
 */
using VALVINOR.XPath;

namespace VALVINOR.Extensions.XPath;

public static class XPathNodeExtensions
{
    public static IEnumerable<XPathAttribute> FindAttributesNamed(this XPathNode node, params string[] names)
    {
        return FindAttributesNamed(node, (ICollection<string>)names);
    }

    public static IEnumerable<XPathAttribute> FindAttributesNamed(this XPathNode node, ICollection<string> names)
    {
        return node.Attributes?.Where(attribute => names.Contains(attribute.Name)) ?? Enumerable.Empty<XPathAttribute>();
    }
}
