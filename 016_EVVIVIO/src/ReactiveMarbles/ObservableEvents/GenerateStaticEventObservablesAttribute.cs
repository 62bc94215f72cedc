/*
 * Assembly-level attribute that stores a single Type. It has no behavior of its own and only
 * records that type for whatever reads the attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;

#nullable enable

// ReSharper disable once CheckNamespace
namespace ReactiveMarbles.ObservableEvents;

[SuppressMessage("Minor Code Smell", "S1144: Unused private types or members should be removed", Justification = "Attribute is used in code generation.")]
[AttributeUsage(AttributeTargets.Assembly)]
internal class GenerateStaticEventObservablesAttribute : Attribute
{
    public GenerateStaticEventObservablesAttribute(Type type) => Type = type;

    public Type Type { get; }
}
