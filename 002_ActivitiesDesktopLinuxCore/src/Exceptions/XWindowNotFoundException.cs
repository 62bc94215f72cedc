using System;

namespace Activities.Desktop.Linux.Core.Exceptions;

/// <summary>
/// Error saying the XWindow was not found.
/// </summary>
public class XWindowNotFoundException: Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="XWindowNotFoundException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public XWindowNotFoundException(string message)
        : base(message)
    {
    }
}
