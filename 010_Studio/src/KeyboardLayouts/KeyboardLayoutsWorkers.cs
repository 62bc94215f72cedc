namespace KeyboardLayouts;

/// <summary>Switches the keyboard layout while a script types text.</summary>
public interface IKeyboardLayoutsWorker
{
}

public sealed class WindowsKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
}

public sealed class LinuxKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
}

/// <summary>For platforms whose layouts the Studio can't switch.</summary>
public sealed class EmptyKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
}
