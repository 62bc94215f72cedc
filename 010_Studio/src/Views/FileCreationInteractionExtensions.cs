using System.Reactive.Disposables;
using Studio.ViewModels.WelcomeScreen;

namespace Studio.Views;

internal static class FileCreationInteractionExtensions
{
    /// <summary>
    /// Binds the view model's New-file wizard request to the wizard window. The wizard
    /// (Views/Creation) joins with its own issue; until then the create commands stay disabled and
    /// there is nothing to bind.
    /// </summary>
    public static IDisposable BindFileCreationInteraction(this WelcomeScreen.WelcomeScreenView view, WelcomeScreenViewModel? viewModel) =>
        Disposable.Empty;
}
