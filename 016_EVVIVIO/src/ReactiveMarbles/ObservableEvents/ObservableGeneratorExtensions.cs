/*
 * Provides an Events extension method on any value that ignores its argument and always returns
 * the default NullEvents value.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace
namespace ReactiveMarbles.ObservableEvents;

[SuppressMessage("Minor Code Smell", "S1144: Unused private types or members should be removed", Justification = "Property is used in code generation.")]
internal static class ObservableGeneratorExtensions
{
#pragma warning disable CA1822
    public static NullEvents Events<T>(this T eventHost) => default;
#pragma warning restore CA1822
}
