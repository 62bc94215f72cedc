/*
 * Returns the last enabled node, or null when none is enabled or Nodes is null.
 */
using VALVINOR.XPath;

namespace VALVINOR.Extensions.XPath;

public static class XPathSettingsExtensions
{
    public static XPathNode? TakeLastEnabledNode(this XPathSettings settings)
    {
        return settings.Nodes?.LastOrDefault(node => node.IsEnabled);
    }
}
