using System.Collections.Immutable;

namespace CodeContractor.Completion;

/// <summary>
/// One completion suggestion: the text to insert, its description (computed on demand) and the
/// Roslyn tags that tell its kind (Method, Property, Class, Keyword, ...).
/// </summary>
public interface CompletionItem
{
    string Text { get; }

    Task<string?> Description { get; }

    ImmutableArray<string> Tags { get; }
}
