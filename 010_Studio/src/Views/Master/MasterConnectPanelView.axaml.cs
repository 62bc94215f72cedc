/*
 * Wires a master-connection panel's fields and buttons to its view model for as long as the
 * control is active. The address, user name and password boxes are two-way bound and are enabled
 * only while the status is Disconnected. The Connect and Disconnect buttons swap visibility
 * depending on whether Disconnect can execute. Each Connect or Disconnect result shows a message
 * box on the hosting window, and after a connect the window closes once the box is dismissed.
 * Pressing Enter in any of the three boxes runs Connect.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using BR.Master.Enum;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.ViewModels.Master;

namespace Studio.Views.Master
{
    public partial class MasterConnectPanelView : ReactiveUserControl<MasterConnectPanelViewModel>
    {
        public MasterConnectPanelView()
        {
            InitializeComponent();
            // Every subscription made here is added to d, so it is disposed when the view
            // deactivates and does not outlive the view.
            this.WhenActivated(
                d =>
                {
                    // Status changes are moved onto the UI thread before they set IsEnabled,
                    // because Avalonia controls may only be changed there.
                    var isDisconnected = this.WhenAnyValue(x => x.ViewModel.Status, status => status is ConnectionStatus.Disconnected).ObserveOn(RxApp.MainThreadScheduler);
                    this.Bind(this.ViewModel, vm => vm.ServerAddress, v => v.ServerAddressTextBox.Text).DisposeWith(d);
                    isDisconnected.BindTo(this, v => v.ServerAddressTextBox.IsEnabled).DisposeWith(d);
                    this.Bind(this.ViewModel, vm => vm.UserName, v => v.UserNameTextBox.Text).DisposeWith(d);
                    isDisconnected.BindTo(this, v => v.UserNameTextBox.IsEnabled).DisposeWith(d);
                    this.Bind(this.ViewModel, vm => vm.Password, v => v.PasswordTextBox.Text).DisposeWith(d);
                    isDisconnected.BindTo(this, v => v.PasswordTextBox.IsEnabled).DisposeWith(d);

                    this.Bind(this.ViewModel, vm => vm.AutoConnectToMaster, v => v.AutoConnectToMasterCheckBox.IsChecked)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel, vm => vm.RemoveCredentials, v => v.RemoveCredentialsButton)
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel, vm => vm.Connect, v => v.ConnectButton).DisposeWith(d);

                    // Connect is visible exactly when Disconnect cannot execute, so only one of
                    // the two buttons shows at a time.
                    this.WhenAnyObservable(v => v.ViewModel.Disconnect.CanExecute)
                        .Select(canDisconnect => !canDisconnect)
                        .BindTo(this, v => v.ConnectButton.IsVisible)
                        .DisposeWith(d);

                    // Each Connect result shows a box only if the window is visible; Switch
                    // ignores an earlier box's result when a newer one starts, and the window is
                    // closed after the box is dismissed.
                    this.WhenAnyObservable(v => v.ViewModel.Connect)
                        .Select(_ => this.GetWindow())
                        .Where(window => window.IsVisible)
                        .Select(window => ShowMessage(window, Localization.Messages.MessageBox_MasterConnection_Connected))
                        .Switch()
                        .Do(_ => this.GetWindow().Close())
                        .Subscribe()
                        .DisposeWith(d);

                    this.BindCommand(this.ViewModel, vm => vm.Disconnect, v => v.DisconnectButton).DisposeWith(d);

                    this.WhenAnyObservable(v => v.ViewModel.Disconnect.CanExecute)
                        .BindTo(this, v => v.DisconnectButton.IsVisible)
                        .DisposeWith(d);

                    this.WhenAnyObservable(v => v.ViewModel.Disconnect)
                        .Select(_ => this.GetWindow())
                        .Where(window => window.IsVisible)
                        .Select(window => ShowMessage(window, Localization.Messages.MessageBox_MasterConnection_Disconnected))
                        .Switch()
                        .Subscribe()
                        .DisposeWith(d);

                    // Enter in any field invokes Connect, and InvokeCommand skips the call while
                    // Connect cannot execute.
                    Observable.Merge(this.ServerAddressTextBox.GetObservable(InputElement.KeyDownEvent), this.UserNameTextBox.GetObservable(InputElement.KeyDownEvent), this.PasswordTextBox.GetObservable(InputElement.KeyDownEvent))
                        .Where(e => e.Key is Key.Enter)
                        .Select(_ => Unit.Default)
                        .InvokeCommand(this, v => v.ViewModel.Connect)
                        .DisposeWith(d);
                });
        }

        /// <summary>
        /// FromAsync starts the box lazily on each subscription, scheduled on the main thread.
        /// </summary>
        private static IObservable<ButtonResult> ShowMessage(Window window, string message)
        {
            return Observable.FromAsync(() => MessageBoxes.ShowAsync(window, message, Localization.Messages.MessageBox_MasterConnection_Title), RxApp.MainThreadScheduler);
        }
    }
}
