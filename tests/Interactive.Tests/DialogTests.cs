using System.Collections.Concurrent;
using System.Diagnostics;
using Activities.Interactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Desktop.Tests;
using Splat;
using VALVINOR.Logic;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Interactive.Tests;

/// <summary>
/// Scripts with the dialog steps, run by the engine with the dialog services registered as ValvRun,
/// the Studio and the Agent register them; the windows open on $DISPLAY and are driven with xdotool.
/// </summary>
public class DialogTests
{
    private static readonly BlockingCollection<Window> Opened = new();

    static DialogTests()
    {
        Locator.CurrentMutable
            .RegisterLazySingletonAnd<IMessage<MessageBox>>(() => new Interactive.Avalonia.MessageBox())
            .RegisterLazySingletonAnd<IMessage<InputBox>>(() => new Interactive.Avalonia.InputBox());
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => Opened.Add((Window)sender!));
    }

    [Fact]
    public void MessageBoxCountsDownOnOkAndClosesItself()
    {
        var clock = Stopwatch.StartNew();
        var run = Start(Script(Step<MessageBox>(("Message", "Hello"), ("TimeoutSeconds", 2))));
        var window = NextWindow();

        Assert.Equal("OK (2)", OnUi(() => Button(window, "OkButton").Content));
        Thread.Sleep(1300);
        Assert.Equal("OK (1)", OnUi(() => Button(window, "OkButton").Content));

        var result = run.Result;
        Assert.Empty(result.Errors);
        Assert.InRange(clock.Elapsed.TotalSeconds, 1.9, 10);
    }

    [Fact]
    public void InputBoxPutsTheTypedTextIntoTheVariable()
    {
        var run = Start(Script(Step<InputBox>(("Message", "Name?"), ("InputText", "=text"))).Var<string>("text", null));
        var window = NextWindow();

        Focus(window);
        XHost.Run("xdotool", "type", "--delay", "30", "hello world");
        XHost.Run("xdotool", "key", "Return");

        var result = run.Result;
        Assert.Empty(result.Errors);
        Assert.Equal("hello world", result["text"]);
    }

    [Fact]
    public void InputBoxGivesNoTextOnEscapeOrCancel()
    {
        var run = Start(Script(Step<InputBox>(("InputText", "=text"))).Var("text", "before"));
        var window = NextWindow();
        Focus(window);
        XHost.Run("xdotool", "type", "typed");
        XHost.Run("xdotool", "key", "Escape");
        Assert.Null(run.Result["text"]);

        run = Start(Script(Step<InputBox>(("InputText", "=text"))).Var("text", "before"));
        window = NextWindow();
        Focus(window);
        XHost.Run("xdotool", "type", "typed");
        var cancel = OnUi(() => Button(window, "CancelButton").PointToScreen(new Point(10, 10)));
        XHost.Run("xdotool", "mousemove", "--sync", cancel.X.ToString(), cancel.Y.ToString(), "click", "1");
        Assert.Null(run.Result["text"]);
    }

    [Fact]
    public void InputBoxLeftAloneClosesByTheTimeoutWithNoText()
    {
        var run = Start(Script(Step<InputBox>(("TimeoutSeconds", 1), ("InputText", "=text"))).Var("text", "before"));
        var window = NextWindow();

        Assert.Equal("Cancel (1)", OnUi(() => Button(window, "CancelButton").Content));
        var result = run.Result;
        Assert.Empty(result.Errors);
        Assert.Null(result["text"]);
    }

    [Fact]
    public void StoppingTheScriptClosesTheOpenDialog()
    {
        var result = Prepare();
        var run = Task.Run(() => result.Manager.StartAsync(Script(Step<MessageBox>(("Message", "Waiting"))), null, null, false));
        var window = NextWindow();

        result.Manager.Stop();

        Assert.True(run.Wait(TimeSpan.FromSeconds(10)), "the run goes on");
        Assert.False(OnUi(() => window.IsVisible));
    }

    private static Task<RunResult> Start(Script script) => Task.Run(() => Run(script));

    private static Window NextWindow()
    {
        Assert.True(Opened.TryTake(out var window, TimeSpan.FromSeconds(30)), "no window opened");
        return window;
    }

    private static T OnUi<T>(Func<T> read) => Dispatcher.UIThread.Invoke(read);

    private static Button Button(Window window, string name) => window.FindControl<Button>(name)!;

    /// <summary>
    /// Activates the window and moves the keyboard focus to its first field, as a user would.
    /// </summary>
    private static void Focus(Window window)
    {
        var id = OnUi(() => window.TryGetPlatformHandle()!.Handle);
        XHost.Run("xdotool", "windowactivate", "--sync", id.ToString());
        XHost.Run("xdotool", "key", "Tab");
    }
}
