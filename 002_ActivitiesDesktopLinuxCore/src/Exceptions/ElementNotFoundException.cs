using System;

namespace Activities.Desktop.Linux.Core.Exceptions;

/// <summary>
/// Error saying the element was not found based on the selector.
/// </summary>
public class ElementNotFoundException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ElementNotFoundException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public ElementNotFoundException(string message)
        : base(message)
    {
    }
}
