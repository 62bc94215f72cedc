using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Desktop.Core.Extensions;
using Desktop.Core.Input;
using Desktop.Core.Mouse;
using Desktop.InputHooks;
using EVVIVIO.X11;
using Splat;
using XdoLib;
using Xunit;
using HookButton = Desktop.Core.Input.MouseClickType;

namespace Desktop.Tests;

public class InputTests
{
    private static readonly ModernDependencyResolver Resolver = Build();

    private static ModernDependencyResolver Build()
    {
        var resolver = new ModernDependencyResolver();
        resolver.RegisterXdo().RegisterMouseEmulator().RegisterHookEventListener();
        return resolver;
    }

    [Fact]
    public void MoveCursorToShowsInXdotool()
    {
        Resolver.GetService<IMouseEmulator>()!.MoveCursorTo(new Point(50, 60));

        Assert.StartsWith("x:50 y:60 ", XHost.Run("xdotool", "getmouselocation"));
    }

    [Fact]
    public void XdoReadsThePointerAndTheWindowUnderIt()
    {
        using var window = new TestWindow();
        var point = new Point(window.Bounds.X + 20, window.Bounds.Y + 30);
        XHost.Run("xdotool", "mousemove", point.X.ToString(), point.Y.ToString());

        using var xdo = Resolver.GetService<IXdoFactory>()!.CreateNew();

        Assert.Equal(point, xdo.GetMouseLocation());
        var under = xdo.GetWindowUnderCursor();
        using var display = XLib.XOpenDisplay(null);
        Assert.Contains(new Window((nuint)window.Id), display.GetAllChildren(under).Append(under));
    }

    [Fact]
    public async Task HookHearsXdotoolClickAndEscape()
    {
        using var window = new TestWindow();
        var hook = Resolver.GetService<IHookEventListener>()!;
        var click = hook.MouseDown.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
        var escape = hook.KeyboardKeyDown.FirstAsync(x => x.EventCode == EventCode.KeyEscape).Timeout(TimeSpan.FromSeconds(5)).ToTask();

        XHost.Run("xdotool", "mousemove", (window.Bounds.X + 20).ToString(), (window.Bounds.Y + 20).ToString(), "click", "1");
        XHost.Run("xdotool", "key", "Escape");

        Assert.Equal(HookButton.Left, (await click).ClickType);
        await escape;
    }

    [Fact]
    public async Task EmulatedRightClickReachesTheHookAsRight()
    {
        using var window = new TestWindow();
        var hook = Resolver.GetService<IHookEventListener>()!;
        var click = hook.MouseDown.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
        var emulator = Resolver.GetService<IMouseEmulator>()!;

        // Inside a window: on the root window the window manager would open its menu.
        emulator.MoveCursorTo(new Point(window.Bounds.X + 20, window.Bounds.Y + 20));
        emulator.Click(Desktop.Core.Mouse.MouseClickType.RightClick);

        Assert.Equal(HookButton.Right, (await click).ClickType);
    }
}
