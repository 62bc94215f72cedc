/*
 * Code-behind for the About view. While the view is active, it binds the version, ID and license
 * text and the buttons to the view model, and registers handlers for the activation window, the
 * deletion message boxes and the log save dialog. Each binding and handler is added to the
 * activation disposable, so all of them are released when the view deactivates. The view model
 * drives everything through commands and interactions; this class only shows UI and hands results
 * back.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia.Controls.Mixins;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.Assistive;
using Studio.Interactions;
using Studio.ViewModels;
using System.IO;
using Avalonia.Controls;
using Studio.Localization;
using NuGet.Versioning;
using UI.Controls;
using MsBox.Avalonia;


namespace Studio.Views;

public partial class AboutProductView : ReactiveUserControl<AboutProductViewModel>
{
    public AboutProductView()
    {
        InitializeComponent();
        
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.ProductVersion, v => v.VersionContentTextBlock.Text)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.Guid, v => v.IDContentTextBlock.Text)
                .DisposeWith(d);
            
            // A Verified status shows the verified label followed by the stop date in the current
            // culture's short date format. Any other status shows only the demo label, and Entity
            // is read only in the Verified case.
            this.OneWayBind(ViewModel, vm => vm.LicenseInfo, v => v.LicenseContentTextBlock.Text,
                    licenseInfo => licenseInfo.Status == QLicense.LicenseStatus.Verified
                        ? $"{UIElements.AboutWindow_LicenseContentLabel_VerifiedMode}{licenseInfo.Entity.StopDate.ToShortDateString()}"
                        : $"{UIElements.AboutWindow_LicenseContentLabel_DemoMode}")
                .DisposeWith(d);
            
            // A license type value T shows as "(T)". A missing entity or the type None leaves the
            // text empty, so no empty parentheses appear.
            this.OneWayBind(ViewModel, vm => vm.LicenseInfo, v => v.LicenseTypeTextBlock.Text,
                    licenseInfo => licenseInfo.Entity is null || licenseInfo.Entity.LicenseType == QLicense.LicenseTypes.None
                        ? string.Empty
                        : $"({licenseInfo.Entity.LicenseType})")
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.CopyGuid, v => v.CopyIdButton)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.AddLicense, v => v.LicenseAddButton)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.CanAddLicense,  v => v.LicenseAddButton.IsVisible)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.DeleteLicense, v => v.LicenseDeleteButton)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.CanDeleteLicense,  v => v.LicenseDeleteButton.IsVisible)
                .DisposeWith(d);
            
            // This interaction is static, not taken from the view model. Registering it here ties
            // its handler's lifetime to this view's activation, and the dialog's owner is this
            // view's window.
            DialogInteractions.ShowActivationDialog.RegisterHandler(HandleShowActivationDialog)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ConfirmLicenseDeletion, HandleConfirmLicenseDeletion)
                .DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ShowDeletionResult, HandleShowDeletionResult)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.UnloadingLogsCommand, v => v.UnloadingLogsButton)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel, vm => vm.ShowSaveFileDialogInteraction, ShowSaveFileDialog)
                .DisposeWith(d);

            
            // The busy indicator shows the spinner for as long as the log export command is
            // executing.
            this.WhenAnyObservable(v => v.ViewModel.UnloadingLogsCommand.IsExecuting)
                .BindTo(this, v => v.busyIndicator.IsBusy)
                .DisposeWith(d);
            
            // The event is marked handled before the page opens, so the pointer release does not
            // travel further up the visual tree.
            OpenInstructionsTextBlock.GetObservable(PointerReleasedEvent)
                .Do(e => e.Handled = true)
                .Subscribe(_ => KnowledgeBaseManager.OpenActivationInstructionsPage())
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.CloseViewCommand, v => v.CloseBtn)
                .DisposeWith(d);
        });
    }
    
    /// <summary>
    /// The input view model is given to a new ActivationWindow. The window is shown modally over
    /// this view's window, and its bool result becomes the interaction output.
    /// </summary>
    private async Task HandleShowActivationDialog(IInteractionContext<ActivationViewModel, bool> context)
    {
        var dialog = new ActivationWindow
        {
            ViewModel = context.Input
        };
        var result = await dialog.ShowDialog<bool>(this.GetWindow());
        context.SetOutput(result);
    }
    
    private async Task HandleConfirmLicenseDeletion(IInteractionContext<Unit, bool> context)
    {
        var result = await MessageBoxes.ShowAsync(this.GetWindow(),
            Messages.MessageBox_AboutWindow_DeleteLicense_Message,
            Messages.MessageBox_AboutWindow_DeleteLicense_Caption,
            ButtonEnum.YesNo);
                
        // Only Yes counts as confirmation; No or closing the box gives false.
        context.SetOutput(result == ButtonResult.Yes);
    }
    
    private async Task HandleShowDeletionResult(IInteractionContext<(bool success, string message), Unit> context)
    {
        // On failure, the message from the view model is appended to the localized error text.
        var (success, message) = context.Input;
        if (success)
        {
            await MessageBoxes.ShowAsync(this.GetWindow(),
                Messages.MessageBox_AboutWindow_DeleteLicenseSuccess_Message,
                Messages.MessageBox_AboutWindow_DeleteLicenseSuccess_Caption);
        }
        else
        {
            await MessageBoxes.ShowErrorAsync(this.GetWindow(),
                Messages.MessageBox_AboutWindow_DeleteLicenseError_Error + $"{message}",
                Messages.MessageBox_AboutWindow_DeleteLicenseError_Caption);
        }
        // The output must be set even though it carries no data, because ReactiveUI treats an
        // interaction whose handler never sets output as unhandled.
        context.SetOutput(Unit.Default);
    }
    
    /// <summary>
    /// The input is a suggested full path that seeds the picker. For example, C:\Logs\app.zip gives
    /// the folder C:\Logs, the name app.zip and the extension .zip.
    /// </summary>
    private async Task<IObservable<Unit>> ShowSaveFileDialog(IInteractionContext<string, string> interaction)
    {
        string path = interaction.Input;
        var topLevel = VisualRoot as TopLevel;

        // The result stays an empty string when there is no TopLevel or no file is chosen, so the
        // caller gets empty rather than null.
        var result = string.Empty;
        
        if (topLevel != null)
        {
            string? directoryPath = Path.GetDirectoryName(path);
            var startingFolder = await topLevel.StorageProvider.TryGetFolderFromPathAsync(directoryPath);

            string fileName = Path.GetFileName(path);
            string extension = Path.GetExtension(path);

            var options = new FilePickerSaveOptions
            {
                SuggestedStartLocation = startingFolder,
                SuggestedFileName = fileName,
                DefaultExtension = extension
            };
            
            var file = await topLevel.StorageProvider.SaveFilePickerAsync(options);

            // A cancelled picker returns null, so the result stays empty.
            if (file is { Path: not null })
            {
                result = file.Path.LocalPath;
            }
        }

        // Observable.Start sets the output on the main thread scheduler once this method has
        // finished awaiting the picker.
        return Observable.Start(() => interaction.SetOutput(result), RxApp.MainThreadScheduler);
    }
}
