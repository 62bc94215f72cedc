namespace ReactiveMarbles.ObservableEvents;

using System;

/// <summary>
/// Attribute used to generate static event types.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal class GenerateStaticEventObservablesAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GenerateStaticEventObservablesAttribute"/> class.
    /// </summary>
    /// <param name="type">The type to generate event types for.</param>
    public GenerateStaticEventObservablesAttribute(Type type)
    {
        // Only an assembly may carry this attribute, and since AllowMultiple defaults to false, it
        // can appear once per assembly.
        Type = type;
    }

    /// <summary>
    /// Gets the type to generate event types for.
    /// </summary>
    public Type Type { get; }
}
