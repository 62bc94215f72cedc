using System.Collections.Immutable;
using CodeContractor.Completion;

namespace VALVINOR.Engine;

/// <summary>
/// Mutable copy of a MethodInfoItem (one overload) for the code editor.
/// </summary>
public class MethodInfoItemImpl : MethodInfoItem
{
    public string Name { get; set; }

    public string Signature { get; set; }

    public ImmutableArray<string> Parameters { get; set; }

    public MethodInfoItemImpl(MethodInfoItem basic)
    {
        Name = basic.Name;
        Signature = basic.Signature;
        Parameters = basic.Parameters;
    }
}
