/*
 * Holds a dialog that edits a grid of argument items. While the control is active, the grid shows
 * the view model's items, three buttons run its commands, and the window closes with true after
 * the accept command or false on Escape. Code editors in each row write their text back to that
 * row's ArgumentItem. Delete buttons remove their row's item from the view model's collection.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using VALVINOR.Core;
using ReactiveUI;
using Studio.Controls.Editors;
using Studio.Localization;
using Studio.ViewModels.Editors;

namespace Studio.Controls.Creators
{
    public partial class DictionaryCreator : ReactiveUserControl<DictionaryCreatorViewModel>
    {
        public DictionaryCreator()
        {
            InitializeComponent();

            // Everything registered here is disposed with d, so bindings and the close
            // subscription end on deactivation and are rebuilt on the next activation.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, 
                    vm => vm.Items, v => v.itemsDataGrid.ItemsSource)
                        .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.ClearAllCommand, v => v.clearAllButton)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.AddColumnCommand, v => v.addColumnButton)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.AcceptChangesCommand, v => v.okButton)
                    .DisposeWith(d);

                // Tunnel routing lets the window see Escape before a focused child, such as a code
                // editor, can handle it.
                Observable.Merge(
                    this.WhenAnyObservable(v => v.ViewModel.AcceptChangesCommand)
                        .Select(_ => true),
                    // Escape is the same as Closing the dialog
                    this.GetWindow().GetObservable(KeyDownEvent, Avalonia.Interactivity.RoutingStrategies.Tunnel)
                        .Where(e => e.Key == Avalonia.Input.Key.Escape)
                        .Select(_ => false)
                ).Subscribe(dialogResult =>
                {
                    this.GetWindow().Close(dialogResult);
                })
                .DisposeWith(d);
            });
        }
        
        private void HandleCodeEditorTextChanged(object? sender, EventArgs c)
        {
            if (sender is not CodeEditor codeEditor
                || codeEditor.DataContext is not ArgumentItem argument)
                return;

            // Only the editor named nameCodeEditor sets the name. Any other CodeEditor whose
            // DataContext is an ArgumentItem writes to Expression instead.
            if (codeEditor.Name == "nameCodeEditor")
                argument.ArgumentName = codeEditor.Text;
            else
                argument.Expression = codeEditor.Text;
        }

        private void HandleDeleteButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is not Avalonia.Controls.Button deleteButton
                || deleteButton.DataContext is not ArgumentItem item)
                return;

            // This takes the item out of the same Items collection the grid's ItemsSource is bound
            // to.
            ViewModel!.Items.Remove(item);
        }
    }
    
}
