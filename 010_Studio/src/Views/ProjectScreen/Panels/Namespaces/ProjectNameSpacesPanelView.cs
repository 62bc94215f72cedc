/*
 * Shows a project's namespaces in a list box and wires it to a NamespacesPanelViewModel while the
 * view is active. A button and a context-menu item run the add and delete commands. Selection
 * changes are mirrored into the view model's selected-namespace collection, and the Delete key
 * also runs the delete command. The view model's interaction opens a modal namespace browser.
 * InitializeComponent must run first, because the bindings use the controls it looks up.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using DynamicData;
using ReactiveUI;
using Studio.Extensions;
using Studio.Views.TypeBrowser;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.ProjectScreen.Panels.Namespaces;

[ReactiveUI.ViewContractAttribute("ProjectNameSpacesPanelView")]
public class ProjectNameSpacesPanelView : ReactiveUserControl<NamespacesPanelViewModel>
{
    #nullable disable
    internal ListBox projectNamespaces;
    internal MenuItem removeContexItem;
    internal Button addNamespaces;

    public ProjectNameSpacesPanelView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            this.BindCommand(ViewModel, vm => vm.AddProjectNamespacesCommand, v => v.addNamespaces)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.DeleteProjectNamespacesCommand, v => v.removeContexItem)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel,
                    vm => vm.ProjectNamespaces,
                    v => v.projectNamespaces.ItemsSource)
                .DisposeWith(disposables);
            // Each selection change is paired with the current SelectedNameSpaces collection. If
            // that collection is null, the change is dropped.
            this.projectNamespaces
                .GetObservable(SelectingItemsControl.SelectionChangedEvent)
                .WithLatestFrom(this.WhenAnyValue(v => v.ViewModel.SelectedNameSpaces), ValueTuple.Create)
                .Subscribe(tuple =>
                {
                    var (e, collection) = tuple;
                    if (collection is null)
                        return;
                    // Added items are appended and removed items are removed by value.
                    collection.AddRange(e.AddedItems.Cast<string>());
                    foreach (var item in e.RemovedItems.Cast<string>())
                        collection.Remove(item);
                })
                .DisposeWith(disposables);
            this.projectNamespaces
                .GetObservable(InputElement.KeyDownEvent)
                .Where(args => args.Key == Avalonia.Input.Key.Delete)
                .Select(_ => string.Empty)
                .InvokeCommand(this, x => x.ViewModel.DeleteProjectNamespacesCommand)
                .DisposeWith(disposables);
            this.projectNamespaces
                .GetObservable(InputElement.LostFocusEvent)
                .Subscribe(_ => this.projectNamespaces.SelectedIndex = -1)
                .DisposeWith(disposables);
            this.BindInteraction(ViewModel,
                    vm => vm.ShowNameSpacesInteraction,
                    ShowNameSpaceBrowser)
                .DisposeWith(disposables);
        });
    }

    public async Task ShowNameSpaceBrowser(IInteractionContext<NamespaceBrowserViewModel, bool> interaction)
    {
        var window = new NameSpaceBrowserWindow { ViewModel = interaction.Input };
        var result = await window.ShowDialog<bool?>(VisualExtensions.GetWindow(this));
        // A null dialog result, such as when the window is closed without a value, counts as
        // false.
        interaction.SetOutput(result == true);
    }

    /// <summary>
    /// Each control field stays null if no name scope is found.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
        var nameScope = this.FindNameScope();
        projectNamespaces = nameScope?.Find<ListBox>("projectNamespaces");
        removeContexItem = nameScope?.Find<MenuItem>("removeContexItem");
        addNamespaces = nameScope?.Find<Button>("addNamespaces");
    }
}
