using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Studio;

public static class InteractionExtensions
{
    /// <summary>
    /// Completes an interaction that needs no answer.
    /// </summary>
    public static IObservable<Unit> Return<TInput>(this IInteractionContext<TInput, Unit> context)
    {
        context.SetOutput(Unit.Default);
        return Observable.Return(Unit.Default);
    }
}
