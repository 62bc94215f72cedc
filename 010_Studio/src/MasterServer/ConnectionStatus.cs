namespace BR.Master.Enum;

/// <summary>
/// The Studio's connection to the Master server.
/// </summary>
public enum ConnectionStatus
{
    Disconnected,
    Connecting,
    Connected,
    Fail
}
