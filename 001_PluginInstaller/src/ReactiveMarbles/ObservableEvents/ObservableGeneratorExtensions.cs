namespace ReactiveMarbles.ObservableEvents;

using global::ReactiveMarbles.ObservableEvents;

/// <summary>
/// Generates static types for observable extensions to events.
/// </summary>
internal static class ObservableGeneratorExtensions
{
    /// <summary>
    /// Gets the observable extensions.
    /// </summary>
    /// <typeparam name="T">The type of observable events.</typeparam>
    /// <param name="eventHost">The host for the events.</param>
    /// <returns>The event host.</returns>
    public static NullEvents Events<T>(this T eventHost) => default;
}
