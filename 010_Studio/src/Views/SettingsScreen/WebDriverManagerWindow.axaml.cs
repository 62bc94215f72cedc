/*
 * A window where the user picks a browser driver from a combo box, sees whether it is installed,
 * and runs install, update, uninstall and open-folder commands on its own view model. All wiring
 * happens inside WhenActivated, so each binding and handler is disposed when the window
 * deactivates and set up again if it is activated later. A busy indicator covers install and
 * update runs and names the one that is running. Messages from the view model and from the shared
 * error interaction appear as message boxes, and Escape or the close button closes the window.
 */
using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using Studio.ViewModels.SettingsScreen;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MsBox.Avalonia.Enums;
using Avalonia.Threading;

namespace Studio.Views.SettingsScreen;

public partial class WebDriverManagerWindow : ReactiveWindow<WebDriverManagerViewModel>
{
    public WebDriverManagerWindow()
    {
        InitializeComponent();

        // The view model is created here, before activation, so every binding below has an
        // instance to attach to.
        ViewModel = new WebDriverManagerViewModel();

        this.WhenActivated(d =>
        {
            // Fires when the WebDrivers property itself changes, and then swaps the whole
            // ItemsSource.
            this.WhenAnyValue(v => v.ViewModel.WebDrivers)
                .Subscribe(itemsForDisplay => { BrowserListCombobox.ItemsSource = itemsForDisplay; })
                .DisposeWith(d);

            // Two-way binding: choosing an item sets SelectedDriver, and setting SelectedDriver in
            // code selects that item.
            this.Bind(ViewModel, vm => vm.SelectedDriver, v => v.BrowserListCombobox.SelectedItem)
                .DisposeWith(d);

            // The chain follows SelectedDriver, so both switching drivers and a change to the
            // current driver's IsInstalled update the status text.
            this.WhenAnyValue(v => v.ViewModel.SelectedDriver.IsInstalled)
                .Subscribe(isInstalled =>
                {
                    DriverInstallInfoTextBlock.Text = isInstalled
                        ? UIElements.WebDriverManager_StatusInstalled
                        : UIElements.WebDriverManager_StatusNotInstalled;

                    DriverInstallInfoTextBlock.UpdateLayout();
                })
                .DisposeWith(d);

            // Either command running keeps the indicator busy. For example, install finishing
            // while update still runs gives false || true, so it stays busy.
            this.WhenAnyObservable(v => v.ViewModel!.Install!.IsExecuting, v => v.ViewModel!.Update!.IsExecuting,
                    (isInstalling, isUpdating) => isInstalling || isUpdating)
                .BindTo(this, v => v.InstallIndicator.IsBusy)
                .DisposeWith(d);

            // Only true values pass, so the text is set when an update starts and is left as is
            // when it ends.
            this.WhenAnyObservable(v => v.ViewModel!.Update!.IsExecuting)
                .Where(isExecuting => isExecuting)
                .Select(_ => UIElements.WebDriverManager_UpdatingDriver)
                .BindTo(this, v => v.busyIndicatorTextBlock.Text)
                .DisposeWith(d);

            this.WhenAnyObservable(v => v.ViewModel!.Install!.IsExecuting)
                .Where(isExecuting => isExecuting)
                .Select(_ => UIElements.WebDriverManager_InstallingDriver)
                .BindTo(this, v => v.busyIndicatorTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Install, v => v.InstallButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Update, v => v.UpdateButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Uninstall, v => v.UninstallButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenDir, v => v.OpenDirButton)
                .DisposeWith(d);

            // Runs on the main-thread scheduler because it opens windows. IsInstalled chooses
            // between a plain box and an error box.
            this.BindInteraction(ViewModel, vm => vm.ShowMessageInteraction, context => Observable.Start(
                () =>
                {
                    var message = context.Input.Message ?? string.Empty;
                    var caption = context.Input.Caption ?? string.Empty;
                    if (context.Input.IsInstalled)
                    {
                        MessageBoxes.ShowAsync(this.GetWindow(), message, caption);
                    }
                    else
                    {
                        MessageBoxes.ShowErrorAsync(this.GetWindow(), message, caption);
                    }

                    context.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler)).DisposeWith(d);

            // The handler is on a shared interaction, so while this window is active it also shows
            // install errors raised by other code. Each message is placed into a localized format
            // string.
            MessageInteractions.Error.RegisterHandler(context =>
                    Observable.FromAsync(() => MessageBoxes
                            .ShowAsync(this, string.Format(UIElements.WebDriverManager_InstallErrorFormat, context.Input.Message),
                                UIElements.WebDriverManager_InstallErrorTitle))
                        .SubscribeOn(RxApp.MainThreadScheduler)
                        .Select(_ => Unit.Default)
                        .Do(context.SetOutput))
                .DisposeWith(d);
            // Marking the key event handled stops Escape from being processed further after the
            // window closes.
            this.GetObservable(KeyDownEvent)
                .Where(e => e.Key == Key.Escape)
                .Do(e => e.Handled = true)
                .Subscribe(_ => Close())
                .DisposeWith(d);

            CloseButton.GetObservable(Button.ClickEvent)
                .Do(e => e.Handled = true)
                .Subscribe(_ => Close())
                .DisposeWith(d);
        });
    }
}
