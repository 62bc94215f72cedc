namespace Studio.Notifications
{
    /// <summary>The project screen's notification list.</summary>
    public interface IStudioNotificationManager
    {
    }

    public sealed class StudioNotificationManager : IStudioNotificationManager
    {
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
