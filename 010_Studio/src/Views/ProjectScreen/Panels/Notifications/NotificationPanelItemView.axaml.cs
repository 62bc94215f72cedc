/*
 * Shows one notification in the project screen's panel, coloured by its type, with action and
 * dismiss buttons. On activation it binds the view model's Type through three brush lookups, binds
 * Message to the text block and binds both commands to their buttons. The action button is visible
 * only while its command can execute. All bindings are released when the view deactivates.
 */
using System;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Notifications;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;

namespace Studio.Views.ProjectScreen.Panels.Notifications
{
    public partial class NotificationPanelItemView : ReactiveUserControl<NotificationPanelItemViewModel>
    {
        public NotificationPanelItemView()
        {
            InitializeComponent();

            // Each binding is added to d, so it is disposed when the view deactivates.
            this.WhenActivated(
                d =>
                {
                    this.OneWayBind(ViewModel, vm => vm.Type, v => v.notificationBorder.Background, GetBackgroundBrush)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Type, v => v.notificationBorder.BorderBrush, GetBorderBrush)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Type, v => v.messageTextBlock.Foreground, GetForegroundBrush)
                        .DisposeWith(d);
                    // This subscribes to the current view model's CanExecute and moves to the new
                    // one when ViewModel changes.
                    this.WhenAnyObservable(
                            v => v.ViewModel!.ExecuteActionCommand.CanExecute
                        )
                        .BindTo(this, v => v.actionButton.IsVisible)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Message, v => v.messageTextBlock.Text)
                        .DisposeWith(d);

                    this.BindCommand(ViewModel, vm => vm.ExecuteActionCommand, v => v.actionButton)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.DismissCommand, v => v.dismissButton)
                        .DisposeWith(d);
                });
        }

        private static Brush? GetBackgroundBrush(StudioNotificationType type)
        {
            // An integer cast to the enum that matches no member is rejected here, before a
            // resource key is built from it.
            if (!Enum.IsDefined(type))
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // For a member named X this gives the key StudioNotification.X.Background.
            var key = $"StudioNotification.{type}.Background";

            // This is null when there is no current Application; a resource that is not a Brush
            // fails the cast.
            return (Brush?)Application.Current?.GetResource(key);
        }

        private static Brush? GetBorderBrush(StudioNotificationType type)
        {
            if (!Enum.IsDefined(type))
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // This uses the same key scheme as the background, ending in Border.
            var key = $"StudioNotification.{type}.Border";

            return (Brush?)Application.Current?.GetResource(key);
        }

        private static Brush? GetForegroundBrush(StudioNotificationType type)
        {
            if (!Enum.IsDefined(type))
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // This key ending is shared with the other two lookups, so a theme must define all
            // three for each type.
            var key = $"StudioNotification.{type}.Foreground";

            return (Brush?)Application.Current?.GetResource(key);
        }
    }
}
