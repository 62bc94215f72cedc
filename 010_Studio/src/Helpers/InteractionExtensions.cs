using System;
using ReactiveUI;

namespace Studio.Helpers;

internal static class InteractionExtensions
{
    /// <summary>Registers a view's handler of a view model's interaction; disposing it removes the handler.</summary>
    internal static IDisposable BindInteraction<TInput, TOutput, TDontCare>(this IViewFor view, Interaction<TInput, TOutput> interaction,
        Func<IInteractionContext<TInput, TOutput>, IObservable<TDontCare>> handler)
    {
        return interaction.RegisterHandler(handler);
    }
}
