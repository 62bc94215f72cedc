// ReSharper disable once CheckNamespace
namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// The events of a host that has no events to observe.
/// </summary>
internal readonly struct NullEvents
{
}
