using VALVINOR.Core;

namespace VALVINOR.Collections
{
    /// <summary>
    /// The items of a dictionary a step builds: each argument's name is a key, its expression the value, computed
    /// like any expression argument.
    /// </summary>
    public class DictionarySettings : ExpressionArguments
    {
    }

    /// <summary>The filter a step applies to a table, edited by its own editor.</summary>
    public class FilteringSettings
    {
    }
}
