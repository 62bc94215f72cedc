using System.Reactive;
using ReactiveUI;
using Studio.ViewModels;

namespace Studio.Interactions;

public static class DialogInteractions
{
    /// <summary>Shows the window registered in the locator under the given type, modal to the main window.</summary>
    public static Interaction<Type, Unit> ShowDialogInteraction { get; } = new();

    /// <summary>Shows the activation window; true when a licence was activated.</summary>
    public static Interaction<ActivationViewModel, bool> ShowActivationDialog { get; } = new();
}
