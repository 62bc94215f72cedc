/*
 * Wires the welcome screen's controls to WelcomeScreenViewModel while the view is shown. Text,
 * sort selection, recent items, license panels and a busy indicator are bound to view-model
 * properties, and buttons are bound to its commands. A single-file open request from the view
 * model is answered with the platform file picker. The shared master-server connection status is
 * also watched, and the connect button is restyled on the UI thread.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using ReactiveUI;
using Studio.ViewModels.WelcomeScreen;
using UI.Extensions;

namespace Studio.Views.WelcomeScreen;

public partial class WelcomeScreenView : ReactiveUserControl<WelcomeScreenViewModel>
{
    public WelcomeScreenView()
    {
        InitializeComponent();

        // Each binding and subscription below is added to d, so all of them are disposed when the
        // view deactivates and set up again on the next activation.
        this.WhenActivated(d =>
        {
            // Writes a fixed string into the view model's ProductVersion, which the binding
            // further down shows in ProductVersionTextBlock, so the view both feeds and reads this
            // value.
            Observable.Return("3.0.30.21418")
                .BindTo(this, v => v.ViewModel.ProductVersion)
                .DisposeWith(d);
            
            this.Bind(ViewModel, vm => vm.SearchQuery, v => v.SearchQueryTextBox.Text)
                .DisposeWith(d);
            
            // The selector holds display strings rather than enum values, which is why the two-way
            // binding below casts SelectedItem to string and maps it back with
            // ConvertFromDisplayValue.
            this.OneWayBind(ViewModel, vm => vm.SortTypes, v => v.SortTypeSelector.ItemsSource, types => types.Select(t => t.GetDisplayValue()).ToList())
                .DisposeWith(d);
            
            this.Bind(ViewModel, vm => vm.SelectedSortType, v => v.SortTypeSelector.SelectedItem, t => t.GetDisplayValue(), o => ((string)o).ConvertFromDisplayValue<RecentFilesSortType>())
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.StoryItems, v => v.RecentItems.ItemsSource)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.ProductVersion, v => v.ProductVersionTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenFile, v => v.OpenFileButton)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.CreateNewScriptCommand, v => v.CreateNewScriptButton)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.CreateNewProjectCommand, v => v.CreateNewProjectButton)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.ShowAboutProductViewCommand, v => v.ShowAboutProductViewBtn)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ConnectToMasterCommand, v => v.ConnectToMasterBtn)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenSettingsCommand, v => v.OpenSettingsBtn)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenHotkeyCommand, v => v.OpenHotkeyBtn)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CreateNew, v => v.ShowScriptAndProjectDescBtn)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.ReturnToPreviousScreen, v => v.BackToProjectBtn)
                .DisposeWith(d);

            // WhenAnyObservable follows whichever observable IsLoadingProjectScreen currently
            // holds, so replacing that observable on the view model keeps the busy indicator in
            // sync.
            this.WhenAnyObservable(v => v.ViewModel.IsLoadingProjectScreen)
                .BindTo(this, v => v.busyIndicator.IsBusy)
                .DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ShowSingleFileSelectionDialogInteraction, ShowSingleFileSelectionDialogHandler)
                .DisposeWith(d);
            
            this.BindFileCreationInteraction(ViewModel)
                .DisposeWith(d);
            
            // The license command runs on pointer release instead of through a command binding,
            // and each release sends Unit to AddLicenseCommand.
            AddLicenseBtn
                .GetObservable(InputElement.PointerReleasedEvent)
                .Select(x => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.AddLicenseCommand)
                .DisposeWith(d);
            
            // This binding and the next one use the same flag, one of them inverted, so exactly
            // one of the add-license and display-license panels is visible.
            this.OneWayBind(ViewModel, vm => vm.CanAddLicense, v => v.AddLicenseStackPanel.IsVisible)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.CanAddLicense, v => v.DisplayLicenseStackPanel.IsVisible, x => !x)
                .DisposeWith(d);
            
            // A verified license shows the label followed by the entity's stop date in short date
            // form. Any other status shows the demo-mode text.
            this.OneWayBind(ViewModel, vm => vm.LicenseInfo, v => v.LicenseContentTextBlock.Text,
                    licenseInfo => licenseInfo.Status == QLicense.LicenseStatus.Verified
                        ? $"{Localization.UIElements.AboutWindow_LicenseContentLabel_VerifiedMode}{licenseInfo.Entity.StopDate.ToShortDateString()}"
                        : Localization.UIElements.AboutWindow_LicenseContentLabel_DemoMode
                )
                .DisposeWith(d);
            
            // The brushes are looked up once per activation. If a resource is missing or is not a
            // brush, `as` yields null and that null is assigned as the foreground.
            IBrush? masterOfflineBrush = Application.Current!.GetResource("MasterConnection.Offline") as IBrush;
            IBrush? masterOnlineBrush = Application.Current!.GetResource("MasterConnection.Online") as IBrush;
            
            // ObserveOn moves status changes onto the main thread before the button is touched. A
            // status other than the three handled leaves the button as it was.
            MasterServer.UserConnection.Instance
                .WhenAnyValue(x => x.Status)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(status =>
                {
                    if (status == BR.Master.Enum.ConnectionStatus.Disconnected)
                    {
                        ConnectToMasterBtn.PathIconClasses = "icon offline";
                        ConnectToMasterBtn.Foreground = masterOfflineBrush;
                        ConnectToMasterBtn.Content = Localization.UIElements.WelcomeScreen_MasterStatus_NotConnected;
                    }
                    else if (status == BR.Master.Enum.ConnectionStatus.Connecting)
                    {
                        ConnectToMasterBtn.PathIconClasses = "icon offline";
                        ConnectToMasterBtn.Foreground = Brushes.Orange;
                        ConnectToMasterBtn.Content = Localization.UIElements.WelcomeScreen_MasterStatus_Connecting;   
                    }
                    else if (status == BR.Master.Enum.ConnectionStatus.Connected)
                    {
                        ConnectToMasterBtn.PathIconClasses = "icon online";
                        ConnectToMasterBtn.Foreground = masterOnlineBrush;
                        ConnectToMasterBtn.Content = Localization.UIElements.WelcomeScreen_MasterStatus_Connected;   
                    }
                })
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// Answers the view model's interaction with the chosen local file path, or with null when
    /// nothing usable was picked.
    /// </summary>
    private async Task ShowSingleFileSelectionDialogHandler(IInteractionContext<Unit, string?> interaction)
    {  
        var topLevel = this.GetWindow()!;
        var options = new FilePickerOpenOptions
        {
            Title = Studio.Localization.UIElements.MainWindow_Open,
            AllowMultiple = false,
            FileTypeFilter = Studio.Helpers.FileDialogHelper.ParseFilters(Studio.Localization.UIElements.OpenFileDialog_Filter)
        };
        
        var result = await topLevel.StorageProvider.OpenFilePickerAsync(options);
        // The path is null if the picker is cancelled (empty result) or if the chosen item has no
        // local file-system path.
        string? path = result?.FirstOrDefault()?.TryGetLocalPath();
        
        interaction.SetOutput(path);
    }
}
