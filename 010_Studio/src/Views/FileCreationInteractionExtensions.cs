using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.WelcomeScreen;
using Studio.Views.Creation;

namespace Studio.Views;

internal static class FileCreationInteractionExtensions
{
    /// <summary>
    /// Binds the view model's New-file wizard request to the wizard window, shown modal over the
    /// view's window; it answers true when a file was created.
    /// </summary>
    public static IDisposable BindFileCreationInteraction(this WelcomeScreen.WelcomeScreenView view, WelcomeScreenViewModel? viewModel) =>
        view.BindInteraction(viewModel, vm => vm.ShowFileCreationDialogInteraction, async context =>
        {
            var window = new FileCreationHostWindow { ViewModel = context.Input };
            context.SetOutput(await window.ShowDialog<bool>(view.GetWindow()!));
        });
}
