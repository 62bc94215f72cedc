namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// The events of a host that exposes none.
/// </summary>
internal readonly struct NullEvents
{
}
