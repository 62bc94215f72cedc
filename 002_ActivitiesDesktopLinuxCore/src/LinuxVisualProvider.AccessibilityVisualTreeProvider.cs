/*
 * Finds, selects and looks up UI elements of Linux desktop applications through the AT-SPI
 * accessibility bus over D-Bus, and converts elements to XPath strings and back. Every query
 * shares one lazily opened bus connection, created the first time any method awaits it; opening it
 * switches accessibility on and throws if the required environment variables are missing.
 * Interactive selection waits on keyboard and mouse hooks and reads the cursor point and X window
 * with xdo. It then matches that window to a registered application by comparing X geometry with
 * accessible extents, and descends to the innermost element at the point. XPath lookups strip the
 * leading application node, find the app by its name, and evaluate the rest of the path over that
 * app's accessible tree.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Xml.XPath;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using VALVINOR.Enums;
using VALVINOR.Extensions;
using VALVINOR.XPath;
using Desktop.Core.Input;
using Images.Core;
using Microsoft.Extensions.Logging;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;
using Splat;
using Tmds.DBus.Protocol;
using VisualProvider;
using XdoLib;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Activities.Desktop.Linux.Core;

/// <summary>
/// ONLY WORKS ON LINUX!
/// </summary>
[SupportedOSPlatform("linux")]
public class LinuxVisualProvider : IVisualProviderXPath
{
    /// <summary>
    /// All needed environment variables to enable accessibility subsystem
    /// </summary>
    private static readonly Dictionary<string, string> _variables = new()
    {
        { "GTK_MODULES", "gail:atk-bridge" },
        { "OOO_FORCE_DESKTOP", "gnome" },
        { "GNOME_ACCESSIBILITY", "1" },
        { "QT_ACCESSIBILITY", "1" },
        { "QT_LINUX_ACCESSIBILITY_ALWAYS_ON", "1" },
        { "ACCESSIBILITY_ENABLED", "1" }
    };

    private readonly IHookEventListener _hookEventListener = Locator.Current.GetRequiredService<IHookEventListener>();
    private readonly IVirtualScreen _screen = Locator.Current.GetRequiredService<IVirtualScreen>();
    private readonly ILogger? _logger = Locator.Current.GetService<ILogger>();
    /// <summary>
    /// Uses the static factory declared further down; static initializers run before instance field
    /// initializers, so it is already set here. The instance is released in Dispose.
    /// </summary>
    private readonly IXdo _xdo = _xdoFactory.CreateNew();

    /// <summary>
    /// AT-SPI returns this path when there is no accessible object, for example when nothing lies
    /// at a point or an app has no child. The code treats it as "not found".
    /// </summary>
    private const string NullObjectPath = "/org/a11y/atspi/null";
    /// <summary>
    /// On the registry bus name this object's children are the registered applications, each as a
    /// (bus name, object path) pair.
    /// </summary>
    private const string RootObjectPath = "/org/a11y/atspi/accessible/root";

    /// <summary>
    /// Static and lazy, so the first caller starts the connect sequence and all instances and later
    /// callers await the same task. Lazy's default thread-safe mode runs the factory only once.
    /// </summary>
    private static readonly Lazy<Task<Connection>> _connection = new(GetConnectionAsync);
    private static readonly IXdoFactory _xdoFactory = Locator.Current.GetRequiredService<IXdoFactory>();
    
    public bool IgnoreSelection { get; set; }

    public void Dispose()
    {
        // Only the xdo handle is per instance; the shared static bus connection stays open.
        _xdo.Dispose();
    }

    /// <summary>
    ///     Returns an element for every application registered on the accessibility bus.
    /// </summary>
    public async Task<IReadOnlyList<IVisualElement>> GetVisualTreeRootsAsync(CancellationToken cancellationToken = default)
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        var allApps = await GetAllApplicationPaths().ConfigureAwait(false);
        // Each registry child becomes one root element on the shared connection, in registry
        // order.
        return allApps
            .Select(x => GetAppByPath(x, connection))
            .Select(x => new LinuxUIElement(x.Service.Destination, x.Path, connection))
            .Cast<IVisualElement>()
            .ToList();
    }

    /// <summary>
    ///     Lets the user select an element under the mouse cursor with the left mouse button.
    ///     Escape cancels the selection; while the left Ctrl key is held, clicks are ignored.
    /// </summary>
    /// <param name="options">Element selector options.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task<VisualElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default)
    {
        _logger?.ElementSelectionStarted();
        // Tracks the left Ctrl state: true on key down, false on key up, starting at false.
        // Replay(1) with RefCount hands each new subscriber the latest state at once, which the
        // window boundaries below rely on.
        var isCtrlPressedObservable = _hookEventListener.KeyboardKeyDown
            .Where(x => x.EventCode == EventCode.KeyLeftControl).Select(_ => true).Merge(_hookEventListener.KeyboardKeyUp
                .Where(x => x.EventCode == EventCode.KeyLeftControl).Select(_ => false)).StartWith(false).Replay(1)
            .RefCount();

        // Set by the event that ends the wait: true for Escape, false for a left click.
        var skipGettingTheElement = false;
        // Window opens whenever Ctrl is released and closes when it is pressed. Switch forwards
        // events only from the current window, so Escape and clicks made while left Ctrl is held
        // are dropped. Because the state starts as false, a window is open from the first
        // subscription.
        var mouseDown = _hookEventListener.KeyboardKeyDown
            .Where(x => x.EventCode == EventCode.KeyEscape).Select(_ => true)
            .Merge(_hookEventListener.MouseDown.Where(x => x.ClickType == MouseClickType.Left).Select(_ => false))
            .Window(isCtrlPressedObservable.Where(isCtrlPressed => !isCtrlPressed), _ => isCtrlPressedObservable.Where(isCtrlPressed => isCtrlPressed))
            .Switch()
            .Do(isEsc => skipGettingTheElement = isEsc);

        // Reads the cursor and the window under it on the first Escape or accepted click, on the
        // input hook's thread, so a click that follows a move at once gets where it landed, and
        // the xdo display connection is used by that thread alone.
        var (location, window) = await mouseDown
            .Select(_ => (_xdo.GetMouseLocation(), _xdo.GetWindowUnderCursor()))
            .FirstAsync()
            .ToTask(cancellationToken).ConfigureAwait(false);
        // Escape ends the selection without any bus or X lookups.
        if (skipGettingTheElement)
        {
            _logger?.UserSelectionFinished();
            return null;
        }

        _logger?.UserSelectionFinished(location, window.ToString(), 0);
        // Null when no registered app has extents equal to the geometry of any window around the
        // clicked one.
        var appInDbus = await FindAppByWindow(window).ConfigureAwait(false);
        if (appInDbus is null)
            return null;
            
        _logger?.AppSuccessfullyFound(appInDbus.Value.Item1, appInDbus.Value.Item2);
        // scrollNumber is left at 0, so the innermost element at the point is returned, not an
        // ancestor.
        return await GetCurrentElement(location, appInDbus.Value).ConfigureAwait(false);
    }

    /// <summary>
    ///     Converts <see cref="VisualElementData" /> to <see cref="XPathSettings" />
    /// </summary>
    public XPathSettings? ConvertElementDataToXPath(VisualElementData data)
    {
        // Both a null result and a non-blank error text count as failure, so a partly parsed path
        // is rejected.
        var result = XPathSettings.TryParse(data.XPath, out var exceptionText);
        
        if (result is null || !string.IsNullOrWhiteSpace(exceptionText))
            return null;
        
        result.SetScreenShotBase64(data.ScreenShotBase64);
        return result;
    }

    /// <summary>
    /// Returns an element by provided xpath.
    /// </summary>
    public async Task<IVisualElement?> GetElementByXPathAsync(string xpath, CancellationToken cancellationToken = default)
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        // The path must start with one character, then an app node with a quoted Name, then '/'.
        // Without a '/' after the first character, the range slicing in GetAppName throws.
        var (xpathWithoutApp, appName) = GetAppName(xpath);
        // Name match is exact, and the first app in registry order wins if several share a name.
        var app = await GetAppPathByName(appName).ConfigureAwait(false);
        if (app is null)
            return null;

        var root = GetAppByPath(app.Value, connection);
        var navigator = new DbusXpathNavigator(root);
        var elements = await navigator.SelectSingleNodeAsync(xpathWithoutApp).ConfigureAwait(false);
        // Only nodes backed by an accessible object become elements; other node kinds give null.
        if (elements?.UnderlyingObject is not IAccessible accessible)
            return null;
        // The element is built from the app's bus name and the node's object path.
        return new LinuxUIElement(app.Value.Item1, accessible.Path, connection);
    }

    /// <summary>
    /// Returns enumerable object which can be used to iterate all elements, found by provided xpath.
    /// </summary>
    public async Task<IReadOnlyCollection<IVisualElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken = default)
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        var (xpathWithoutApp, appName) = GetAppName(xpath);
        var app = await GetAppPathByName(appName).ConfigureAwait(false);
        // A missing app yields an empty collection rather than null.
        return app is null ? Array.Empty<IVisualElement>() : await GetElementsFromPath(xpathWithoutApp, app.Value, connection).ConfigureAwait(false);
    }

    private async Task<VisualElementData?> GetCurrentElement(Point atPoint, (string, ObjectPath) appPath, int scrollNumber = 0)
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        var app = GetAppByPath(appPath, connection);
        // The app's first child is taken as its top-level component for hit testing.
        var (name, appRootPath) = await app.GetChildAtIndexAsync(0).ConfigureAwait(false);
        var appRoot = app.Service.CreateComponent(appRootPath);
        // Coordinate type 0 is AT-SPI's screen coordinate type, matching the cursor position read
        // by xdo.
        var (elementBusName, elementPath) = await appRoot.GetAccessibleAtPointAsync(atPoint.X, atPoint.Y, 0).ConfigureAwait(false);

        if (elementPath == NullObjectPath)
            return null;

        // Some toolkits (GTK) give only the direct child at the point, others (Qt) the innermost
        // element. Asking again, level by level, until no child is there gives the innermost for both.
        while (true)
        {
            var (childName, childPath) = await new AccessibilityBusConnection(connection, elementBusName).CreateComponent(elementPath)
                .GetAccessibleAtPointAsync(atPoint.X, atPoint.Y, 0).ConfigureAwait(false);
            // Stops on an empty hit, and also when a component returns itself, which would
            // otherwise loop forever.
            if (childPath == NullObjectPath || childPath == elementPath)
                break;

            (elementBusName, elementPath) = (childName, childPath);
        }

        var linuxElement = new LinuxUIElement(elementBusName, elementPath, connection);
        // Moves up scrollNumber ancestors, stopping early at the top of the tree. For example, 2
        // on a button inside a panel gives the panel's parent.
        for (var i = 0; i < scrollNumber; i++)
        {
            var parent = await linuxElement.GetParentAsync().ConfigureAwait(false);
            if (parent is null)
                break;
            
            linuxElement = parent;
        }

        var relativeXPath = await linuxElement.GetXPathToElementAsync().ConfigureAwait(false);
        // Captures the screen area of the element's rectangle; the image is saved to memory and
        // stored as Base64 next to the XPath.
        var screenshot = _screen.GetScreenshot(await linuxElement.GetRectangleAsync().ConfigureAwait(false));
        using var stream = new MemoryStream();
        screenshot.Save(stream);

        return new VisualElementData(relativeXPath) { ScreenShotBase64 = Convert.ToBase64String(stream.ToArray()) };
    }

    private async Task<(string, ObjectPath)?> FindAppByWindow(Window window)
    {
        _logger?.AppSearchByWindowStarted(window.ToString());
        
        var connection = await _connection.Value.ConfigureAwait(false);
        // Opens a separate X display connection for the geometry queries; it is closed when the
        // method returns.
        using var display = XLib.XOpenDisplay(null);
        var root = XLib.XDefaultRootWindow(display);
        // Climbs to the top-level window under root. Its child windows are the candidates, since
        // an app's reported frame may be any of them.
        var subRoot = FindSubRoot(display, window);
        var children = display.GetAllChildren(subRoot);
        var possibleCoordinates = GetPossibleCoordinates(display, children, root);
        var allApps = await GetAllApplicationPaths().ConfigureAwait(false);
        foreach (var path in allApps)
        {
            var appRoot = GetAppByPath(path, connection);
            var name = await appRoot.GetNameAsync().ConfigureAwait(false);
            _logger?.AppTriedToMatch(name);
            var appInfo = await appRoot.GetChildAtIndexAsync(0).ConfigureAwait(false);
            if (appInfo.Item2 == NullObjectPath)
                continue;
            
            var component = appRoot.Service.CreateComponent(appInfo.Item2);
            // Extents in screen coordinates, so they can be compared with the root-relative X
            // geometry.
            var (x, y, width, height) = await component.GetExtentsAsync(0).ConfigureAwait(false);
            var coords = new[] { x, y, width, height };
            _logger?.AppCoordinates(name, x, y, width, height);
             
            // All four numbers must be equal. For example, an X child at (100, 50) sized 800x600
            // matches extents (100, 50, 800, 600). The first such app in registry order is
            // returned.
            if (possibleCoordinates.Any(s => coords.SequenceEqual(s))) 
                return path;
        }

        return null;
    }

    private async Task<IEnumerable<(string, ObjectPath)>> GetAllApplicationPaths()
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        var registryAccessible = new AccessibilityBusConnection(connection, "org.a11y.atspi.Registry");
        return await registryAccessible.CreateAccessible(RootObjectPath).GetChildrenAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves the app node of an XPath; each app's name is fetched over the bus in turn until one
    /// matches.
    /// </summary>
    private async Task<(string, ObjectPath)?> GetAppPathByName(string appName)
    {
        var connection = await _connection.Value.ConfigureAwait(false);
        var allApps = await GetAllApplicationPaths().ConfigureAwait(false);
        foreach (var appPath in allApps)
        {
            var app = GetAppByPath(appPath, connection);
            var name = await app.GetNameAsync().ConfigureAwait(false);
            if (name == appName)
                return appPath;
        }

        return null;
    }

    private async Task<List<LinuxUIElement>> GetElementsFromPath(string xpath, (string, ObjectPath) appPath, Connection connection)
    {
        var result = new List<LinuxUIElement>();
        var app = GetAppByPath(appPath, connection);
        var navigator = new DbusXpathNavigator(app);
        var xmlNodes = await navigator.SelectAsync(xpath).ConfigureAwait(false);
        foreach (XPathNavigator? node in xmlNodes)
        {
            // Nodes without an accessible object behind them are skipped, not reported.
            if (node!.UnderlyingObject is not IAccessible accessible)
                continue;

            result.Add(new LinuxUIElement(appPath.Item1, accessible.Path, connection));
        }

        return result;
    }

    private static List<int[]> GetPossibleCoordinates(SafeDisplayHandle display, IEnumerable<Window> possibleOptions, Window root)
    {
        return possibleOptions
            .Select(o =>
            {
                var result = new int[4];
                var attributes = default(XWindowAttributes);
                // Width and height come from the window attributes; position comes from the
                // translation below.
                XLib.XGetWindowAttributes(display, o, out attributes);
                int x = 0, y = 0;
                var child = default(Window);
                // Translating point (0, 0) of the window into root coordinates gives its absolute
                // top-left corner, even for nested windows.
                XLib.XTranslateCoordinates(display, o, root, 0, 0, out x, out y, out child);
                result[0] = x;
                result[1] = y;
                result[2] = attributes.width;
                result[3] = attributes.height;
                return result;
            })
            .ToList();
    }

    /// <summary>
    /// Item1 is the bus name and Item2 the object path within that bus.
    /// </summary>
    private static IAccessible GetAppByPath((string, ObjectPath) path, Connection connection)
    {
        var appBusConnection = new AccessibilityBusConnection(connection, path.Item1);
        return appBusConnection.CreateAccessible(path.Item2);
    }

    private static async Task<Connection> GetConnectionAsync()
    {
        // The session bus service only hands out the address of the separate accessibility bus
        // that is connected to below.
        var session = new SessionDbus(Connection.Session, "org.a11y.Bus");
        var bus = session.CreateBus("/org/a11y/bus");
        var status = session.CreateStatus("/org/a11y/bus");
        // Turns the accessibility and screen reader flags on if they are off, before the
        // environment check. A failing check therefore still leaves them switched on.
        if (!await status.GetIsEnabledAsync().ConfigureAwait(false))
            await status.SetIsEnabledAsync(true).ConfigureAwait(false);

        if (!await status.GetScreenReaderEnabledAsync().ConfigureAwait(false))
            await status.SetScreenReaderEnabledAsync(true).ConfigureAwait(false);

        CheckEnvironmentVariables();
        var address = await bus.GetAddressAsync().ConfigureAwait(false);
        var connection = new Connection(address);
        await connection.ConnectAsync().ConfigureAwait(false);
        return connection;
    }

    private static void CheckEnvironmentVariables()
    {
        var allEnvironmentVariables = Environment.GetEnvironmentVariables();
        // A variable passes if its value contains the expected text, ignoring case, so
        // GTK_MODULES=foo:gail:atk-bridge is accepted. Missing or mismatched variables are
        // collected as KEY=VALUE text.
        var notSetVariables = _variables.Where(x =>
            allEnvironmentVariables[x.Key] is not string value || !value.ContainsIgnoreCase(x.Value, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Key + "=" + x.Value).ToList();

        if (!notSetVariables.Any())
            return;

        // Reports every missing setting at once rather than stopping at the first.
        throw new EnvironmentNotConfiguredException(notSetVariables);
    }

    private static (string xpathWithoutApp, string appName) GetAppName(string xpath)
    {
        // Expects one leading character, then an app node holding Name = '...' or Name = "..."
        // (spaces around '=' optional, as AccessibleXpathBuilder writes none), then '/'. For
        // "/App[@Name = 'gedit']/Button" this gives appName "gedit" and xpathWithoutApp "/Button".
        var pathWithoutApp = xpath[1..];
        var nextNodeSlash = pathWithoutApp.IndexOf('/');
        var node = pathWithoutApp[..nextNodeSlash];
        var xpathWithoutApp = pathWithoutApp[nextNodeSlash..];
        // The lookahead keeps the opening quote as the first character of part 1. A node without a
        // quoted Name has no part 1, and indexing it throws.
        var nodeText = Regex.Split(node, @"Name\s*=\s*(?=['""])")[1];
        // Finds the closing quote of the same kind as the opening one, so a name quoted with ' may
        // contain ".
        var nextQuote = nodeText.IndexOf(nodeText[0], 1);
        var appName = nodeText[1..nextQuote];
        return (xpathWithoutApp, appName);
    }

    private static Window FindSubRoot(SafeDisplayHandle display, Window window)
    {
        var result = window;
        Window root = default, parent = default;
        var children = Array.Empty<Window>();
        uint count = 0;
        // The first query gives the window's own parent and the root, which the loop below climbs
        // from.
        XLib.XQueryTree(display, window, out root, out parent, out children, out count);
        var ignoredRoot = default(Window);
        // Climbs parents until the parent is the root window. The result is the top-level window
        // holding the given one, or the window itself if it is already a direct child of root
        // or the root window (which has no parent).
        while (parent != default && root != parent)
        {
            result = parent;
            XLib.XQueryTree(display, parent, out ignoredRoot, out parent, out children, out count);
        }

        return result;
    }
}
