/*
 * Wires the namespaces panel to its view model each time the view activates, and every
 * subscription is passed to the activation disposable so it ends on deactivation. It binds the add
 * and delete commands and the pluggable namespaces list, and chooses the inner view shown by the
 * host. It mirrors the list's selection into the view model's selected-namespaces collection. It
 * also answers the view model's browser interaction with a modal dialog.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using DynamicData;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.TypeBrowser;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.ProjectScreen.Panels.Namespaces
{
    public partial class NamespacesPanelView : ReactiveUserControl<NamespacesPanelViewModel>
    {
        public NamespacesPanelView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.BindCommand(ViewModel, vm => vm.AddScriptNamespacesCommand, v => v.addNamespaces));
                d(this.BindCommand(ViewModel, vm => vm.DeleteScriptNamespacesCommand, v => v.removeContexItem));
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.ViewHost.ViewModel));
                // A null project tree selects the "DefaultScriptNamespacesPanelView" contract, and
                // any loaded tree selects "ProjectNameSpacesPanelView".
                d(this.WhenAnyValue(v => v.ViewModel.ProjectTree)
                    .Select(project => project is null ? "DefaultScriptNamespacesPanelView" : "ProjectNameSpacesPanelView").BindTo(this,
                        view => view.ViewHost.ViewContract));
                d(this.OneWayBind(ViewModel, vm => vm.PluggableNamespaces, v => v.pluggableNamespaces.ItemsSource));

                // Each selection change is paired with the current SelectedNameSpaces collection.
                // Newly selected rows are appended and deselected rows removed, so the collection
                // follows the list; while the collection is null, changes are dropped.
                d(pluggableNamespaces
                    .GetObservable(SelectingItemsControl.SelectionChangedEvent)
                    .WithLatestFrom(this.WhenAnyValue(v => v.ViewModel.SelectedNameSpaces),
                        (args, collection) => (args, collection))
                    .Subscribe(tuple =>
                    {
                        var (args, collection) = tuple;
                        if (collection is null) return;
                        collection.AddRange(args.AddedItems.Cast<string>());
                        foreach (var deleteItem in args.RemovedItems.Cast<string>())
                            collection.Remove(deleteItem);
                    }));

                // Delete removes the selected namespaces; the command gets an empty string instead
                // of a row's namespace.
                d(pluggableNamespaces
                    .GetObservable(KeyDownEvent)
                    .Where(args => args.Key == Key.Delete)
                    .Select(_ => string.Empty)
                    .InvokeCommand(this, v => v.ViewModel.DeleteScriptNamespacesCommand));

                // Clearing the selection on focus loss deselects every row, so the handler above
                // also removes them from SelectedNameSpaces.
                d(pluggableNamespaces
                    .GetObservable(LostFocusEvent)
                    .Subscribe(_ => pluggableNamespaces.SelectedIndex = -1));

                d(this.BindInteraction(ViewModel, vm => vm.ShowNameSpacesInteraction, ShowNameSpaceBrowser));
                // Marks each key press reaching this control as handled, which stops it bubbling
                // to ancestor handlers.
                d(this.GetObservable(KeyDownEvent)
                    .Subscribe(e => e.Handled = true));
            });
        }

        public async Task ShowNameSpaceBrowser(IInteractionContext<NamespaceBrowserViewModel, bool> interaction)
        {
            var dialog = new NameSpaceBrowserWindow
            {
                ViewModel = interaction.Input
            };

            var result = await dialog.ShowDialog<bool?>(this.GetWindow());

            // A dialog closed without a result returns null, which is reported as false.
            interaction.SetOutput(result ?? false);
        }
    }
}
