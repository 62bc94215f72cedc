using System.Collections.Immutable;

namespace CodeContractor.Completion;

/// <summary>
/// One overload of the method (or constructor) being called: its name, the whole signature as
/// C# writes it, and each parameter as "type name".
/// </summary>
public interface MethodInfoItem
{
    string Name { get; }

    string Signature { get; }

    ImmutableArray<string> Parameters { get; }
}
