namespace Desktop.Core.Input;

/// <summary>
/// Key codes of the hook events, with the numbers of the Linux input layer (evdev); an X key code
/// is this number plus 8.
/// </summary>
public enum EventCode
{
    KeyEscape = 1,
    KeyLeftControl = 29,
}

/// <summary>
/// The mouse button of a hook event.
/// </summary>
public enum MouseClickType
{
    Left,
    Middle,
    Right,
}

public sealed record KeyboardHookEvent(EventCode EventCode);

public sealed record MouseHookEvent(MouseClickType ClickType);

/// <summary>
/// Global key and mouse presses, whichever window has the focus.
/// </summary>
public interface IHookEventListener
{
    IObservable<KeyboardHookEvent> KeyboardKeyDown { get; }

    IObservable<KeyboardHookEvent> KeyboardKeyUp { get; }

    IObservable<MouseHookEvent> MouseDown { get; }
}
