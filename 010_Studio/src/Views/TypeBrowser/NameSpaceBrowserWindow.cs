/*
 * Shows the namespace list as a dialog with a search box and hands the user's picks back to the
 * view model. The search box and the list are bound to the view model, and the OK button runs its
 * command. Each command result closes the dialog with true. The view model's selection interaction
 * is answered by copying the list's selection into it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.TypeBrowser;

public partial class NameSpaceBrowserWindow : ReactiveWindow<NamespaceBrowserViewModel>
{
    public NameSpaceBrowserWindow()
    {
        InitializeComponent();

        // The activation scope owns every binding, so each one is disposed when the window
        // deactivates.
        this.WhenActivated(
            disposables =>
            {
                this.BindCommand(this.ViewModel, vm => vm.OkCommand, v => v.OkButton)
                    .DisposeWith(disposables);

                this.WhenAnyObservable(v => v.ViewModel!.OkCommand)
                    .Select(_ => true)
                    .Subscribe(
                        dialogResult => this.Close(dialogResult))
                    .DisposeWith(disposables);

                this.BindInteraction(this.ViewModel, vm => vm.GetSelectedInteraction, this.SetSelectedNamespaces)
                    .DisposeWith(disposables);

                this.Bind(this.ViewModel, vm => vm.SearchQuery, v => v.watermarkSearchBox.Text)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.Namespaces, v => v.namespaceListBox.ItemsSource)
                    .DisposeWith(disposables);
                
            });

    }

    private Task SetSelectedNamespaces(IInteractionContext<Unit, Unit> interaction)
    {
        if (this.namespaceListBox.SelectedItems == null)
            return Task.CompletedTask;

        // Cast fails unless every selected item is a string, and ToArray takes a snapshot of the
        // selection when the interaction is raised.
        this.ViewModel!.SelectedNamespaces = this.namespaceListBox.SelectedItems.Cast<string>().ToArray();

        interaction.SetOutput(Unit.Default);
        return Task.CompletedTask;
    }
}
