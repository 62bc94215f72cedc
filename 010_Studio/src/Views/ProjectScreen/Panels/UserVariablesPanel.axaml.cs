/*
 * Connects the user-variables data grid to its view model. The grid shows the view model's
 * variables. Toolbar and context-menu items run the add, rename, delete, copy and paste commands,
 * and grid shortcuts invoke the same commands. Every binding is created on activation and disposed
 * on deactivation. Renames go through a view-model interaction that this view answers with a modal
 * dialog, and a code-editor handler writes edited text back into a variable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using VALVINOR.Logic.Params;
using DynamicData.Binding;
using ReactiveUI;
using Studio.Behaviors;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Panels;

public partial class UserVariablesPanelView : ReactiveUserControl<UserVariablesPanelViewModel>
{   
    public UserVariablesPanelView()
    {
        InitializeComponent();

        // Each subscription is added to d, so all of them end when the view deactivates and are
        // rebuilt on the next activation.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.UserVariables, v => v.variablesDataGrid.ItemsSource)
                .DisposeWith(d);                                                    
            
            // Whenever the view model or its SelectedVariables collection is replaced, the current
            // collection is handed to DataGridBehavior for the grid.
            this.WhenAnyValue(v => v.ViewModel.SelectedVariables)
                .Subscribe(variables => DataGridBehavior.SetSelectedItems(variablesDataGrid, variables))
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.AddVariableCommand, v => v.addVarriable)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.RenameVariableCommand, v => v.renameMenuItem)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.DeleteVariableCommand, v => v.deleteMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AddVariableCommand, v => v.addNewVariableMenuItem)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.CopyVariablesCommand, v => v.copyMenuItem)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.PasteVariablesCommand, v => v.pasteMenuItem)
                .DisposeWith(d);

            // Marking the event handled stops further routing, and InvokeCommand runs the command
            // only when it can execute.
            variablesDataGrid.GetObservable(KeyDownEvent)
                .Where(e => e.Key == Key.Delete)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.DeleteVariableCommand)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ShowVariableRenameDialogInteraction, RenameVariableDialogHandler)
                .DisposeWith(d);

            // Tunnel routing lets the grid see Ctrl+C before its child controls do. The Source
            // check limits the shortcut to when the grid itself, not a cell editor, is the target.
            // Exact equality with Control means Ctrl+Shift+C does not match.
            variablesDataGrid.GetObservable(KeyDownEvent, RoutingStrategies.Tunnel)
                .Where(e => e.Source is DataGrid 
                            && e.KeyModifiers == KeyModifiers.Control 
                            && e.Key == Key.C)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.CopyVariablesCommand)
                .DisposeWith(d);
            
            variablesDataGrid.GetObservable(KeyDownEvent, RoutingStrategies.Tunnel)
                .Where(e => e.Source is DataGrid 
                            && e.KeyModifiers == KeyModifiers.Control 
                            && e.Key == Key.R)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.RenameVariableCommand)
                .DisposeWith(d);
            
            // Emits after each completed rename, so the grid lays out again with the changed
            // names.
            this.WhenAnyObservable(x => x.ViewModel.RenameVariableCommand)
                .Subscribe(_ => variablesDataGrid.UpdateLayout())
                .DisposeWith(d);
            
            var keyDownObservable = variablesDataGrid.GetObservable(KeyDownEvent);

            // Unlike copy and rename, paste listens on bubbling events with no source check, so
            // Ctrl+V raised in a child that leaves it unhandled also pastes.
            keyDownObservable
                .Where(e => e.KeyModifiers == KeyModifiers.Control && e.Key == Key.V)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.PasteVariablesCommand)
                .DisposeWith(d);

            this.WhenAnyObservable(x => x.ViewModel.PasteVariablesCommand)
                .Subscribe(_ => variablesDataGrid.UpdateLayout())
                .DisposeWith(d);
            
            keyDownObservable
                .Where(e => e.Key == Key.Delete)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.DeleteVariableCommand)
                .DisposeWith(d);

            // Selection starts empty on every activation, first in the grid and then in the view
            // model when one is set.
            variablesDataGrid.SelectedItems.Clear();
            ViewModel?.SelectedVariables.Clear();
        });
    }
    
     /// <summary>
     /// The dialog's bool result becomes the interaction's output. The work is scheduled on the
     /// main thread because it creates and shows a window.
     /// </summary>
     private IObservable<Unit> RenameVariableDialogHandler(IInteractionContext<RenameVariableViewModel, bool> interaction) =>
            Observable.FromAsync(async () =>
            {
                Window dialog = new Window
                {
                    Content = new RenameVariableView { ViewModel = interaction.Input },
                    ShowInTaskbar = false,
                    MinWidth = 550,
                    MinHeight = 200,
                    Title = Localization.UIElements.RenameVariableView_Title,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
                
                // The dialog is modal to the window returned by GetWindow, and the await resumes
                // only after it closes.
                bool result = await dialog.ShowDialog<bool>(this.GetWindow());
                interaction.SetOutput(result);
            }, RxApp.MainThreadScheduler);

     /// <summary>
     /// Copies the editor's text into the Variable it is bound to, and ignores any other sender or
     /// data context.
     /// </summary>
     private void HandleCodeEditorTextChanged(object? sender, EventArgs e)
     {
         if (sender is Controls.Editors.CodeEditor codeEditor)
         {
             if (codeEditor.DataContext is Variable variable)
             {
                 variable.DefaultValueExpression = codeEditor.BindingText;
             }
         }
     }
}
