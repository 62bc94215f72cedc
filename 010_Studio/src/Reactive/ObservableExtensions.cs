using System.Reactive.Linq;

namespace Studio.Reactive;

public static class ObservableExtensions
{
    /// <summary>
    /// For each value, the observable of the branch its predicate picks; the one picked before is
    /// dropped (disposed) when the next value comes.
    /// </summary>
    public static IObservable<TResult> Branch<T, TResult>(this IObservable<T> source, Func<T, bool> predicate,
        Func<T, IObservable<TResult>> whenTrue, Func<T, IObservable<TResult>> whenFalse) =>
        source.Select(value => predicate(value) ? whenTrue(value) : whenFalse(value)).Switch();
}
