using System;
using System.Collections.ObjectModel;

namespace Studio.Notifications
{
    /// <summary>How a notification is shown (the brushes StudioNotification.{type}.Background/Border/Foreground).</summary>
    public enum StudioNotificationType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>One message of the project screen's notification list, with an optional action.</summary>
    public sealed class StudioNotification
    {
        public StudioNotification(StudioNotificationType type, string message, Action? action = null)
        {
            Type = type;
            Message = message;
            Action = action;
        }

        public StudioNotificationType Type { get; }

        public string Message { get; }

        public Action? Action { get; }
    }

    /// <summary>The project screen's notification list.</summary>
    public interface IStudioNotificationManager
    {
        ReadOnlyObservableCollection<StudioNotification> Notifications { get; }

        void Notify(StudioNotification notification);

        void Dismiss(StudioNotification notification);
    }

    public sealed class StudioNotificationManager : IStudioNotificationManager
    {
        private readonly ObservableCollection<StudioNotification> _notifications = new();

        public StudioNotificationManager()
        {
            Notifications = new ReadOnlyObservableCollection<StudioNotification>(_notifications);
        }

        public ReadOnlyObservableCollection<StudioNotification> Notifications { get; }

        public void Notify(StudioNotification notification)
        {
            _notifications.Add(notification);
        }

        public void Dismiss(StudioNotification notification)
        {
            _notifications.Remove(notification);
        }
    }
}

namespace Studio.Notifications.Handlers
{
    /// <summary>The handlers that act on the project screen's notifications.</summary>
    public interface IStudioNotificationHandlerContainer
    {
    }

    public sealed class StudioNotificationHandlerContainer : IStudioNotificationHandlerContainer
    {
    }
}
