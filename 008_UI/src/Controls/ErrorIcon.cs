using Avalonia.Controls.Primitives;

namespace UI.Controls;

/// <summary>
/// A small red error mark; the views set its tool tip to the error text and show it while there is one.
/// </summary>
public class ErrorIcon : TemplatedControl
{
}
