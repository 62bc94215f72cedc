/*
 * Code-behind for a dialog that edits a list of expression arguments. It loads the markup, caches
 * the named controls, and wires them to the view model only while the view is active. The grid's
 * rows and selection, the add, remove, import and remove-all buttons and menu items, and the OK
 * and Cancel buttons each map onto a view model property or command. Pressing Delete in the grid
 * runs the remove command. The hosting window closes when the accept or cancel command emits a
 * result, or when Escape reaches the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Editors;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("ExpressionArgumentsEditorView")]
public partial class ExpressionArgumentsEditorView : ReactiveUserControl<ExpressionArgumentsEditorViewModel>
{
    /// <summary>
    /// InitializeComponent fills these fields by name lookup, so each one stays null if the markup
    /// has no element with that name or there is no name scope.
    /// </summary>
    internal Border ButtonPanel;
    internal Button ImportArgumentsButton;
    internal Button AddArgumentButton;
    internal Button RemoveAllArgumentsButton;
    internal Border ArgumentsDataGridPanel;
    internal DataGrid ArgumentsDataGrid;
    internal MenuItem AddArgumentMenuItem;
    internal MenuItem RemoveArgumentMenuItem;
    internal Button OkButton;
    internal Button CancelButton;

    public ExpressionArgumentsEditorView()
    {
        // Loads the markup and fills the control fields that the activation bindings below read.
        this.InitializeComponent();

        // Every binding and subscription is added to d, so it is disposed when the view
        // deactivates and none outlives the view.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel,
                vm => vm.AllowEditingCollection,
                v => v.ButtonPanel.IsVisible)
                .DisposeWith(d);

            // Squares the left corners only while editing is allowed. For example, true gives (0,
            // 4, 4, 0) and false gives 4 on all four corners.
            this.OneWayBind(ViewModel,
                    vm => vm.AllowEditingCollection,
                    v => v.ArgumentsDataGridPanel.CornerRadius,
                    canEdit => canEdit ? new CornerRadius(0, 4, 4, 0) : new CornerRadius(4))
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                    vm => vm.Arguments,
                    v => v.ArgumentsDataGrid.ItemsSource)
                .DisposeWith(d);

            // This binding is two-way: picking a row sets SelectedArgument, and changing
            // SelectedArgument moves the grid's selection.
            this.Bind(ViewModel,
                    vm => vm.SelectedArgument,
                    v => v.ArgumentsDataGrid.SelectedItem)
                .DisposeWith(d);

            // AddArgument is bound to both this menu item and AddArgumentButton below.
            this.BindCommand(ViewModel,
                    vm => vm.AddArgument,
                    v => v.AddArgumentMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.RemoveArgument,
                    v => v.RemoveArgumentMenuItem)
                .DisposeWith(d);

            // "Remove a row when pressing Delete key" behavior
            this.ArgumentsDataGrid
                .GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Tunnel)
                .Where(e => e.Source is DataGrid && e.Key == Key.Delete)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.RemoveArgument)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.ImportArguments,
                    v => v.ImportArgumentsButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.AddArgument,
                    v => v.AddArgumentButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.RemoveAllArguments,
                    v => v.RemoveAllArgumentsButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                    vm => vm.AcceptChangesCommand,
                    v => v.OkButton)
                .DisposeWith(d);

            // After the accept or cancel command emits, the merged subscription below closes the
            // window.
            this.BindCommand(ViewModel,
                    vm => vm.CancelChanges,
                    v => v.CancelButton)
                .DisposeWith(d);

            // Close the dialog box
            Observable
                .Merge(
                    this.WhenAnyObservable(v => v.ViewModel.AcceptChangesCommand).Select(_ => true),
                    this.WhenAnyObservable(v => v.ViewModel.CancelChanges).Select(_ => true),
                    this.GetWindow().GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Tunnel)
                        .Where(e => e.Source is Window && e.Key == Key.Escape).Select(_ => true))
                .Subscribe(dialogResult => this.GetWindow().Close())
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Passing false skips loading the markup but still runs the name lookups. A null name scope
    /// leaves every field null.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();
        ButtonPanel = nameScope?.Find<Border>("ButtonPanel");
        ImportArgumentsButton = nameScope?.Find<Button>("ImportArgumentsButton");
        AddArgumentButton = nameScope?.Find<Button>("AddArgumentButton");
        RemoveAllArgumentsButton = nameScope?.Find<Button>("RemoveAllArgumentsButton");
        ArgumentsDataGridPanel = nameScope?.Find<Border>("ArgumentsDataGridPanel");
        ArgumentsDataGrid = nameScope?.Find<DataGrid>("ArgumentsDataGrid");
        AddArgumentMenuItem = nameScope?.Find<MenuItem>("AddArgumentMenuItem");
        RemoveArgumentMenuItem = nameScope?.Find<MenuItem>("RemoveArgumentMenuItem");
        OkButton = nameScope?.Find<Button>("OkButton");
        CancelButton = nameScope?.Find<Button>("CancelButton");
    }
}
