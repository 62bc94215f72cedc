/*
 * Shows a grid of script parameters and connects its buttons, context-menu items and keyboard
 * shortcuts to view-model commands while the control is active. Ctrl+C, Ctrl+V, Ctrl+R and Delete
 * on the grid are marked handled and turned into command calls, and each paste or rename result
 * makes the grid refresh its layout. The view model's selection collection is pushed into the grid
 * through a behavior. The rename interaction is answered with a modal dialog. Choosing the
 * placeholder type in a combo box opens a type browser, and code editor edits are written back to
 * the row's parameter.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using DynamicData.Binding;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;
using Studio.Views.TypeBrowser;
using UI.Assistive;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.ProjectScreen.Panels;

public partial class ScriptParametersPanelView : ReactiveUserControl<ScriptParametersPanelViewModel>
{
    public ScriptParametersPanelView()
    {
        InitializeComponent();
        // Every binding and subscription is added to d, so it is disposed on deactivation and
        // created again on the next activation.
        this.WhenActivated(d =>
        {
            // VALUES
            this.OneWayBind(
                    ViewModel, 
                    vm => vm.ScriptParameters, 
                    v => v.ParametersDataGrid.ItemsSource)
                .DisposeWith(d);

            // Whenever the SelectedParameters reference changes, the new collection is handed to
            // the grid behavior.
            this.WhenAnyValue(v => v.ViewModel.SelectedParameters)
                .Subscribe(
                    parameters => 
                        Behaviors.DataGridBehavior.SetSelectedItems(ParametersDataGrid, parameters))
                .DisposeWith(d);
            // COMMANDS
            this.BindCommand(
                    ViewModel,
                    vm => vm.AddNewParameterCommand,
                    v => v.AddParameterButton)
                .DisposeWith(d);

            // The button and this menu item share one command, so both are enabled or disabled
            // together.
            this.BindCommand(
                    ViewModel,
                    vm => vm.AddNewParameterCommand,
                    v => v.AddParameterMenuItem)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    vm => vm.CopyParametersCommand,
                    v => v.copyMenuItem)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    vm => vm.PasteParametersCommand,
                    v => v.pasteMenuItem)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    vm => vm.RenameParameterCommand,
                    v => v.renameMenuItem)
                .DisposeWith(d);

            this.BindCommand(
                    ViewModel,
                    vm => vm.RemoveParameterCommand,
                    v => v.deleteMenuItem)
                .DisposeWith(d);

            // Copy listens in the tunnel phase and requires the grid itself as the source. The
            // shortcut is caught before children see it, but not when a cell's own control has
            // focus.
            this.ParametersDataGrid.GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Tunnel)
                .Where(e => e.Source is DataGrid && e.KeyModifiers == KeyModifiers.Control && e.Key == Key.C)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.CopyParametersCommand)
                .DisposeWith(d);

            // Paste, rename and delete share one observable of direct and bubbling key events on
            // the grid.
            var keyEvents = this.ParametersDataGrid.GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            
            keyEvents
                .Where(e => e.KeyModifiers == KeyModifiers.Control && e.Key == Key.V)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.PasteParametersCommand)
                .DisposeWith(d);

            // Each result of the paste command triggers a layout pass so the changed rows are
            // redrawn.
            this.WhenAnyObservable(x => x.ViewModel.PasteParametersCommand)
                .Subscribe(_ => ParametersDataGrid.UpdateLayout())
                .DisposeWith(d);
            
            keyEvents
                .Where(e => e.KeyModifiers == KeyModifiers.Control && e.Key == Key.R)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.RenameParameterCommand)
                .DisposeWith(d);
            
            this.WhenAnyObservable(x => x.ViewModel.RenameParameterCommand)
                .Subscribe(_ => ParametersDataGrid.UpdateLayout())
                .DisposeWith(d);
            
            // Delete has no modifier check, so Shift+Delete and similar combinations also remove
            // rows. It calls RemoveSelectedParameters, not the RemoveParameterCommand bound to the
            // delete menu item.
            keyEvents
                .Where(e => e.Key == Key.Delete)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.RemoveSelectedParameters)
                .DisposeWith(d);

            // INTERACTIONS
            this.BindInteraction(
                    ViewModel,
                    vm => vm.ShowParameterRenameDialog,
                    RenameVariableDialogHandler)
                .DisposeWith(d);
            
            // ERROR FIX
            ParametersDataGrid.SelectedItems.Clear();
            // The grid and the view-model selections are both emptied on activation so they start
            // out in agreement. The null-conditional skips the view model if none is set yet.
            ViewModel?.SelectedParameters.Clear();
        });
    }

    private async void ScriptParameterComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // This reacts only to a change from an earlier item to the placeholder. A first selection
        // has no removed item and is ignored, and RemovedItems[0] is needed below to revert.
        if (sender is ComboBox comboBox && e.AddedItems.Count > 0 && e.RemovedItems.Count > 0 && e.AddedItems[0] == TypesManager.Placeholders.NewItem)
        {
            var viewModel = new TypeBrowserViewModel(ScriptParametersPanelViewModel.AllTypes);
            var window = new TypeBrowserWindow{
                ViewModel = viewModel,
            };
            
            await window.ShowDialog(this.GetWindow());

            if (viewModel.CreatedType != null)
            {
                // The created type is reused if it is already known. When FindType returns null,
                // the type is registered as a user type.
                var availableType = TypesManager.FindType(viewModel.CreatedType);
                availableType ??= TypesManager.AddUserType(viewModel.CreatedType);
                
                comboBox.SelectedItem = availableType;
            }
            else
            {
                // If the browser is closed without creating a type, the previous item is restored.
                // The SelectionChanged this raises has the placeholder in RemovedItems, not
                // AddedItems, so the condition fails and the handler does not loop.
                comboBox.SelectedItem = e.RemovedItems[0];
            }
            
            e.Handled = true;
        }
    }

    private void HandleCodeEditorTextChanged(object? sender, EventArgs c)
    {
        // This acts only for editors whose DataContext is a parameter row, and it copies
        // BindingText on every change.
        if (sender is Controls.Editors.CodeEditor editor && editor.DataContext is VALVINOR.Logic.Parameter parameter)
        {
            parameter.DefaultValueExpression = editor.BindingText;
        }
    }
    
    private async Task RenameVariableDialogHandler(IInteractionContext<RenameVariableViewModel, bool> interaction)
    {
        var view = new Window
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new RenameVariableView
            {
                ViewModel = interaction.Input,
            },
            ShowInTaskbar = false,
            MinWidth = 550,
            MinHeight = 200,
            Title = Localization.UIElements.RenameVariableView_Title,
            SizeToContent = SizeToContent.WidthAndHeight,
        };
        // The dialog is modal to this control's window, and its bool result becomes the
        // interaction's output for the awaiting view model.
        var isOk = await view.ShowDialog<bool>(this.GetWindow());
        interaction.SetOutput(isOk);
    }
}
