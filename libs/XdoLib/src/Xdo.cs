namespace XdoLib;

using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;

/// <summary>
/// Creates xdo instances, each with its own display connection.
/// </summary>
public interface IXdoFactory
{
    IXdo CreateNew();
}

/// <summary>
/// The pointer queries of libxdo.
/// </summary>
public interface IXdo : IDisposable
{
    /// <summary>
    /// The pointer position in root window coordinates.
    /// </summary>
    Point GetMouseLocation();

    /// <summary>
    /// The top-level window under the pointer as libxdo reports it (under a reparenting window
    /// manager, the frame that holds the client), or the root window.
    /// </summary>
    Window GetWindowUnderCursor();
}

[SupportedOSPlatform("linux")]
public sealed class XdoFactory : IXdoFactory
{
    public IXdo CreateNew() => new Xdo();
}

/// <summary>
/// libxdo (libxdo.so.3) on the display named by DISPLAY.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed partial class Xdo : IXdo
{
    private const string LibXdo = "libxdo.so.3";

    private nint _xdo;

    public Xdo()
    {
        _xdo = xdo_new(null);
        if (_xdo == 0)
            throw new InvalidOperationException("Cannot open the X display for xdo.");
    }

    public Point GetMouseLocation()
    {
        xdo_get_mouse_location(_xdo, out var x, out var y, out _);
        return new Point(x, y);
    }

    public Window GetWindowUnderCursor()
    {
        xdo_get_window_at_mouse(_xdo, out var window);
        return new Window(window);
    }

    public void Dispose()
    {
        var xdo = Interlocked.Exchange(ref _xdo, 0);
        if (xdo != 0)
            xdo_free(xdo);
    }

    [LibraryImport(LibXdo, StringMarshalling = StringMarshalling.Utf8)]
    private static partial nint xdo_new(string? display);

    [LibraryImport(LibXdo)]
    private static partial void xdo_free(nint xdo);

    [LibraryImport(LibXdo)]
    private static partial int xdo_get_mouse_location(nint xdo, out int x, out int y, out int screen);

    [LibraryImport(LibXdo)]
    private static partial int xdo_get_window_at_mouse(nint xdo, out nuint window);
}
