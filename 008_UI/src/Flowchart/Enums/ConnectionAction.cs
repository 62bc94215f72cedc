namespace UI.Flowchart.Enums;

public enum ConnectionAction
{
    Connected,
    Disconnected
}
