/*
 * Shows the view model's notifications in an items control and hides the whole panel while the
 * collection is empty. Both bindings exist only while the view is active and are disposed on
 * deactivation.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System.Reactive.Disposables;
using System;
using Avalonia.Controls;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;

namespace Studio.Views.ProjectScreen.Panels.Notifications
{
    [SingleInstanceView]
    public partial class NotificationPanelView : ReactiveUserControl<NotificationPanelViewModel>
    {
        public NotificationPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Notifications, v => v.notificationsItemsControl.ItemsSource)
                    .DisposeWith(d);

                // Converts the count to visibility: a count of 0 gives false and hides the panel,
                // while a count of 3 gives true and shows it.
                this.OneWayBind(ViewModel, vm => vm.Notifications.Count, v => v.IsVisible, count => count > 0)
                    .DisposeWith(d);
            });
        }
    }
}
