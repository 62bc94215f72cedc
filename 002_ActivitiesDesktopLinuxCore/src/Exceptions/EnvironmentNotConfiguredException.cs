using System;
using System.Collections.Generic;

namespace Activities.Desktop.Linux.Core.Exceptions;

/// <summary>
/// Error thrown when the environment is not configured. Generally this is a result of
/// user not setting up the environment variables DISPLAY, and XAUTHORITY
/// </summary>
public class EnvironmentNotConfiguredException : Exception
{
    /// <summary>
    /// Gets an enumberable of the environment variables that are not set.
    /// </summary>
    public IEnumerable<string> NotSetVariables { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnvironmentNotConfiguredException"/> class.
    /// </summary>
    /// <param name="notSetVariables">The environment variables that are not set.</param>
    public EnvironmentNotConfiguredException(IEnumerable<string> notSetVariables)
    {
        // The sequence is stored as passed, not copied. No message reaches the base, so the
        // variable names are available only here.
        NotSetVariables = notSetVariables;
    }
}
