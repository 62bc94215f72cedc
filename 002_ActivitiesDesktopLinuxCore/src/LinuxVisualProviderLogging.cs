/*
 * Declares logging methods as ILogger extensions, whose bodies are generated from LoggerMessage
 * attributes, one fixed event ID and level per message. They cover element selection by the user
 * and matching an app to a window.
 */
using Activities.Desktop.Linux.Core;
using Microsoft.Extensions.Logging;

namespace Activities.Desktop.Linux.Core;

#pragma warning disable CA1031 // Do not catch general exception types
#pragma warning disable CA1851 // Possible multiple enumerations of 'IEnumerable' collection
#pragma warning disable CA2254 // Template should be a static expression
#pragma warning disable SA1649 // File name should match first type name

internal static partial class LinuxVisualProviderLogging
{
    #region User interaction

    [LoggerMessage(10970, LogLevel.Trace, "Element selection started.")]
    internal static partial void ElementSelectionStarted(this ILogger logger);

    /// <summary>
    /// scrollNumber defaults to 0 when the caller omits it.
    /// </summary>
    [LoggerMessage(10971, LogLevel.Debug, "User selected element at point {location} at window {window} with scroll number {scrollNumber}")]
    internal static partial void UserSelectionFinished(this ILogger logger, System.Drawing.Point location, string window, int scrollNumber = 0);

    /// <summary>
    /// An overload with the same name but its own event ID and Information level, for a selection
    /// that ends with Esc.
    /// </summary>
    [LoggerMessage(10972, LogLevel.Information, "User finished selection with Esc")]
    internal static partial void UserSelectionFinished(this ILogger logger);

    #endregion

    #region App

    [LoggerMessage(10973, LogLevel.Trace, "App search by window {window} started.")]
    internal static partial void AppSearchByWindowStarted(this ILogger logger, string window);

    [LoggerMessage(10974, LogLevel.Trace, "App {appName} tried to match.")]
    internal static partial void AppTriedToMatch(this ILogger logger, string appName);

    /// <summary>
    /// The four numbers are logged as x, y, width and height, in that order.
    /// </summary>
    [LoggerMessage(10975, LogLevel.Trace, "App {appName} coordinates are {x} {y} {width} {height}.")]
    internal static partial void AppCoordinates(this ILogger logger, string appName, int x, int y, int width, int height);

    /// <summary>
    /// Logs the matched app by bus name and object path.
    /// </summary>
    [LoggerMessage(10976, LogLevel.Trace, "App {busName} {objectPath} successfully matched.")]
    internal static partial void AppSuccessfullyFound(this ILogger logger, string busName, string objectPath);
    #endregion
}
