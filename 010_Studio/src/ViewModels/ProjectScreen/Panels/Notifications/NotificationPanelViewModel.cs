using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Studio.Notifications;

namespace Studio.ViewModels.ProjectScreen.Panels.Notifications;

/// <summary>The notification list of the project screen, over the Studio's notification manager.</summary>
public class NotificationPanelViewModel : ReactiveObject
{
    private readonly ReadOnlyObservableCollection<NotificationPanelItemViewModel> _notifications;

    public NotificationPanelViewModel(IStudioNotificationManager manager)
    {
        manager.Notifications.ToObservableChangeSet()
            .Transform(notification => new NotificationPanelItemViewModel(notification, manager))
            .Bind(out _notifications)
            .Subscribe();
    }

    public ReadOnlyObservableCollection<NotificationPanelItemViewModel> Notifications => _notifications;
}

public class NotificationPanelItemViewModel : ReactiveObject
{
    public NotificationPanelItemViewModel(StudioNotification notification, IStudioNotificationManager manager)
    {
        Notification = notification;
        DismissCommand = ReactiveCommand.Create(() => manager.Dismiss(notification));
        // The action runs once: the notification goes when its action has been taken.
        ExecuteActionCommand = ReactiveCommand.Create(() =>
        {
            notification.Action!();
            manager.Dismiss(notification);
        }, Observable.Return(notification.Action is not null));
    }

    public StudioNotification Notification { get; }

    public StudioNotificationType Type => Notification.Type;

    public string Message => Notification.Message;

    public ReactiveCommand<Unit, Unit> ExecuteActionCommand { get; }

    public ReactiveCommand<Unit, Unit> DismissCommand { get; }
}
