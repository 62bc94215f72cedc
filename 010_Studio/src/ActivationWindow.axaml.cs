/*
 * Binds the activation window's controls to its view model while the window is active, and closes
 * it with false from the demo button or true from the activate button. The view model's
 * file-dialog interaction is answered here with a single-file picker whose output is a local path
 * or null.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Studio
{
    [SingleInstanceView]
    public partial class ActivationWindow : ReactiveWindow<ActivationViewModel>
    {
        public ActivationWindow()
        {
            InitializeComponent();

            // Passing each subscription to d ends it on deactivation, so bindings do not outlive
            // the window.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.UID, v => v.UidTextBox.Text));
                d(this.BindCommand(ViewModel, vm => vm.CopyUidCommand, v => v.CopyUidButton));
                d(this.BindCommand(ViewModel, vm => vm.ChooseFileCommand, v => v.ChooseFileButton));
                d(this.BindCommand(ViewModel, vm => vm.OpenKnowledgeBaseCommand, v => v.OpenKnowledgeBaseButton));
                d(this.BindCommand(ViewModel, vm => vm.ActivateCommand, v => v.ActivateButton));

                var closing = DemoButton.GetObservable(Button.ClickEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                    .Select(_ => false);
                // Closes once ActivateCommand has copied the file: closing on the click itself would unbind
                // the command before the button runs it.
                var activate = this.WhenAnyObservable(v => v.ViewModel.ActivateCommand)
                    .Select(_ => true);
                d(Observable.Merge(closing, activate).Subscribe(result =>
                {
                    Close(result);
                }));

                d(this.BindInteraction(ViewModel, vm => vm.ShowFileDialogInteraction, async context =>
                {
                    FilePickerOpenOptions options = new()
                    {
                        AllowMultiple = false,
                        FileTypeFilter = FileDialogHelper.ParseFilters(UIElements.ActivationWindow_Dialog_Filter)
                    };
                    // Cancelling gives an empty list, so FirstOrDefault yields null; a picked item
                    // without a local path also yields null.
                    var result = (await StorageProvider.OpenFilePickerAsync(options)).FirstOrDefault()?.TryGetLocalPath();
                    context.SetOutput(result);
                }));
            });
        }
    }
}
