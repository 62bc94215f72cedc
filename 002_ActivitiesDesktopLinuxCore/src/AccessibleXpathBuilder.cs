using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// A class to build the xpath to an atspi element.
    /// </summary>
    internal static class AccessibleXpathBuilder
    {
        private const string NullObjectPath = "/org/a11y/atspi/null";

        /// <summary>
        /// Gets the XPath to element asynchronously.
        /// </summary>
        /// <param name="appRoot">The app root.</param>
        /// <returns>The xpath in a task.</returns>
        public static async Task<string> GetXPathToElementAsync(IAccessible appRoot)
        {
            // Build xpath string by going up to the parents and adding them to the stack.
            var elementsStack = new Stack<IAccessible>();
            elementsStack.Push(appRoot);
            var parentPath = await appRoot.GetParentAsync().ConfigureAwait(false);

            // The walk stops at the null object path or at an element that reports itself as its
            // own parent. Each step costs one parent request on the bus.
            while (parentPath.Item2 != NullObjectPath)
            {
                // Ancestors are created on the starting element's service, so the whole chain
                // stays on that bus name.
                var parent = appRoot.Service.CreateAccessible(parentPath.Item2);

                elementsStack.Push(parent);
                parentPath = await parent.GetParentAsync().ConfigureAwait(false);

                // This is how you find out that the application itself (the root) does not have a parent.
                if ((string)parentPath.Item2 == (string)parent.Path)
                {
                    break;
                }
            }

            var strBuilder = new StringBuilder();

            // Popping reverses the upward walk, so the topmost ancestor is written first and the
            // starting element last.
            while (elementsStack.TryPop(out var element))
            {
                strBuilder.Append('/');
                await AddElementToXpathAsync(strBuilder, element).ConfigureAwait(false);
            }

            return strBuilder.ToString();
        }

        // Append the element to the xpath by its role name and its defined properties.
        private static async Task AddElementToXpathAsync(StringBuilder stringBuilder, IAccessible element)
        {
            var roleName = await element.GetRoleNameAsync().ConfigureAwait(false);
            // Spaces become underscores to give a legal XPath element name.
            // DbusXpathNavigator.LocalName does the same, so built paths match what the navigator
            // reports.
            stringBuilder.Append(roleName.Replace(' ', '_'));

            var properties = new Dictionary<string, string>
            {
                ["Name"] = await element.GetNameAsync().ConfigureAwait(false),
                ["AccessibleId"] = await element.GetAccessibleIdAsync().ConfigureAwait(false),
            };

            // Index filter is needed in case none of the properties are defined.
            var index = await element.GetIndexInParentAsync().ConfigureAwait(false);
            // Index 0 is left out, so a first child with no name and no id gets no filter at all.
            if (index > 0)
            {
                properties["Index"] = index.ToString();
            }

            var validProperties = properties.Where(x => !string.IsNullOrWhiteSpace(x.Value));
            if (!validProperties.Any())
            {
                return;
            }

            // For example, Name OK and Index 2 give [@Name='OK' and @Index='2'], the same strings
            // the navigator returns for those attributes.
            var filter = validProperties.Select(p => $"@{p.Key}={ToXPathLiteral(p.Value)}");
            stringBuilder.Append('[').Append(string.Join(" and ", filter)).Append(']');
        }

        // Quote a value as an XPath 1.0 literal, using concat() when it holds both quote kinds.
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return $"'{value}'";
            }

            if (!value.Contains("\""))
            {
                return $"\"{value}\"";
            }

            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
