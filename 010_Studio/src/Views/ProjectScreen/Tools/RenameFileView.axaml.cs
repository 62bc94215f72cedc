/*
 * A dialog for renaming a file or a script, whose labels and title switch on the view model's
 * IsScript flag and whose text box is bound both ways to NewFileName. When the window is
 * activated, it wires the rename button to the Rename command. It then closes the window with true
 * when Rename emits and with false when Cancel is clicked. Finally, it selects the base name so
 * that typing replaces the name but leaves the extension.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class RenameFileView : ReactiveWindow<RenameFileViewModel>
    {
        public RenameFileView()
        {
            InitializeComponent();
            newScriptNameTextBox.Focus();
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.IsScript, v => v.RenameFileTextBlock.Text, isScript => isScript ? UIElements.RenameScriptView_RenameScript : UIElements.RenameFileView_RenameFile).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsScript, v => v.Title, isScript => isScript ? UIElements.RenameScriptView_Title : UIElements.RenameFileView_Title).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsScript, v => v.RenameFileNewFileNameTextBlock.Text, isScript => isScript ? UIElements.RenameScriptView_NewScriptName : UIElements.RenameFileView_NewFileName).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FileToRename, v => v.scriptToRenameTextBlock.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.NewFileName, v => v.newScriptNameTextBox.Text).DisposeWith(d);


                this.BindCommand(ViewModel, vm => vm.Rename, v => v.renameScriptButton).DisposeWith(d);
                // Rename results and Cancel clicks merge into one stream, so the first to fire
                // sets the dialog result.
                this.WhenAnyObservable(v => v.ViewModel.Rename)
                    .Select(_ => true)
                    .Merge(cancelButton.GetObservable(Button.ClickEvent)
                                       .Select(_ => false))
                    .Subscribe(dialogResult => Close(dialogResult))
                    .DisposeWith(d);

                // Select the file name without the extension
                var name = Path.GetFileNameWithoutExtension(newScriptNameTextBox.Text);
                // Selects from 0 to the base name's length; for "Main.cs" that is 0..4, covering
                // "Main".
                if (name != null)
                {
                    newScriptNameTextBox.SelectionStart = 0;
                    newScriptNameTextBox.SelectionEnd = name.Length;
                    newScriptNameTextBox.Focus();
                }
            });
        }
    }
}
