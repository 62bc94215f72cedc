/*
 * Window that shows NuGet license entries for the user to accept or decline. While active it binds
 * its list and two buttons to the view model, and it closes itself when the view model raises its
 * close interaction.
 */
using System;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Avalonia.Controls;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager
{
    public partial class NugetLicenseConfirmView : ReactiveWindow<NugetLicenseConfirmViewModel>
    {
        public NugetLicenseConfirmView()
        {
            InitializeComponent();
            // Bindings are made on activation and disposed with d on deactivation, so they do not
            // outlive the shown window.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.LicenseConfirmModels, v => v.lbLicenses.ItemsSource).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.AcceptCommand, v => v.btnAccept).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.DeclineCommand, v => v.btnDecline).DisposeWith(d);
                this.BindInteraction(ViewModel, vm => vm.CloseWindowInteraction, this.CloseWindowHandler).DisposeWith(d);
            });
            this.Title = UIElements.NugetConfirmLicenseWindow_Title;
        }

        private IObservable<Unit> CloseWindowHandler(
            IInteractionContext<Unit, Unit> context)
        {
            // Close runs on the main-thread scheduler because it touches the UI; SetOutput then
            // completes the interaction for the view model awaiting it.
            return System.Reactive.Linq.Observable.Start(() =>
                {
                    Close();
                    context.SetOutput(Unit.Default);
                },
                RxApp.MainThreadScheduler);
        }
    }
}
