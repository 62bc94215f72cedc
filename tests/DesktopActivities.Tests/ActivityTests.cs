using DesktopLinux.Tests;
using System.Drawing;
using Activities.Desktop.Core;
using Activities.Desktop.Linux;
using Activities.Desktop.Linux.Core;
using Desktop.Tests;
using VALVINOR.Extensions;
using VALVINOR.Logic;
using Splat;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace DesktopActivities.Tests;

/// <summary>
/// Each desktop activity run by the engine in a script against the GTK fixture window.
/// </summary>
[Collection(AtSpiCollection.Name)]
public class ActivityTests
{
    private const string App = $"/application[@Name = '{AtSpiHost.AppName}']";
    private const string Button = $"{App}//push_button[@Name='Press me']";
    private const string Toggle = $"{App}//toggle_button[@Name='Toggle me']";
    private const int Checked = 4;

    private readonly AtSpiHost _host;

    public ActivityTests(AtSpiHost host)
    {
        _host = host;
        // What the Studio and the Agent register besides the host's services.
        Locator.CurrentMutable.RegisterFileSystem();
    }

    private LinuxUIElement Find(string xpath) => (LinuxUIElement)AtSpiHost.WaitFor(() => _host.Provider.GetElementByXPathAsync(xpath));

    private static bool IsChecked(LinuxUIElement element) => (element.GetStateAsync().GetAwaiter().GetResult()[0] & (1u << Checked)) != 0;

    private static RunResult RunOk(Script script)
    {
        var result = Run(script);
        Assert.Empty(result.Errors.Select(e => e.Exception.Message));
        return result;
    }

    [Fact]
    public void GetElementsFindsOneAndAll()
    {
        var one = RunOk(Script(Step<GetElementsActivity>(("XPath", Toggle), ("Element", "=e")).Option(0)).Var<UIElement>("e", null));
        var all = RunOk(Script(Step<GetElementsActivity>(("XPath", $"{App}//*[@Name='Press me' or @Name='Toggle me']"), ("Elements", "=l")).Option(1)).Var<List<UIElement>>("l", null));

        Assert.Equal("Toggle me", ((UIElement)one["e"]!).GetText());
        Assert.Equal(["Press me", "Toggle me"], ((List<UIElement>)all["l"]!).Select(e => e.GetText()));
    }

    [Fact]
    public void ElementExistIsTrueForAButtonAndFalseForNone()
    {
        Script Exists(string xpath) => Script(Step<ElementExistActivity>(("XPath", xpath), ("Result", "=r")).Option(0)).Var("r", false);

        Assert.Equal(true, RunOk(Exists(Button))["r"]);
        Assert.Equal(false, RunOk(Exists($"{App}//push_button[@Name='no such button']"))["r"]);
    }

    [Fact]
    public void GetTextReadsTheLabel()
    {
        var result = RunOk(Script(Step<GetTextActivity>(("XPath", $"{App}//label"), ("Text", "=t")).Option(0)).Var("t", ""));

        Assert.Equal("Hello label", result["t"]);
    }

    [Fact]
    public void GetPositionGivesTheRectangleInsideTheWindow()
    {
        var result = RunOk(Script(Step<GetPositionActivity>(("XPath", Button), ("Position", "=p")).Option(0)).Var("p", Rectangle.Empty));

        var position = (Rectangle)result["p"]!;
        Assert.Equal(Find(Button).GetRectangle(), position);
        Assert.True(((UIElement)_host.App).GetRectangle().Contains(position));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ClickTogglesAButton(bool isProgrammatic)
    {
        var before = IsChecked(Find(Toggle));

        RunOk(Script(Step<ClickElementActivity>(("XPath", Toggle), ("IsProgrammatic", isProgrammatic)).Option(0)));

        Assert.True(XHost.WaitFor(() => IsChecked(Find(Toggle)) != before));
    }

    [Fact]
    public void DoScreenshotWritesAPngOfTheElementSize()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "shot.png");

        RunOk(Script(Step<DoScreenshotActivity>(("XPath", Button), ("ImagePath", path)).Option(0)));

        var info = SixLabors.ImageSharp.Image.Identify(path);
        Assert.Equal("image/png", SixLabors.ImageSharp.Image.DetectFormat(path).DefaultMimeType);
        Assert.Equal(Find(Button).GetRectangle().Size, new Size(info.Width, info.Height));
        Directory.Delete(Path.GetDirectoryName(path)!, true);
    }

    [Fact]
    public void MoveWindowMovesByTheOffset()
    {
        var window = (ulong)Find(Button).GetXWindowAsync().GetAwaiter().GetResult()!.Value.Value;
        var before = XHost.WindowPosition(window);

        RunOk(Script(Step<MoveWindowActivity>(("XPath", Button), ("X", 40), ("Y", 30)).Option(0)));

        Assert.True(XHost.WaitFor(() => XHost.WindowPosition(window) == before + new Size(40, 30)));
    }

    [Fact]
    public void ShowAndHideMaximizesIconifiesAndRaises()
    {
        var window = Find(Button).GetXWindowAsync().GetAwaiter().GetResult()!.Value.ToString();
        string Property(string name) => XHost.Run("xprop", "-id", window, name);
        void Fold(int option) => RunOk(Script(Step<WindowShowAndHideActivity>(("Element", Button)).Option(option)));

        Fold(2);
        Assert.True(XHost.WaitFor(() => Property("_NET_WM_STATE").Contains("_NET_WM_STATE_MAXIMIZED_VERT")));
        Fold(2);
        Assert.True(XHost.WaitFor(() => !Property("_NET_WM_STATE").Contains("_NET_WM_STATE_MAXIMIZED_VERT")));
        using (new TestWindow())
        {
            Fold(0);
            Assert.True(XHost.WaitFor(() => XHost.Run("xprop", "-root", "_NET_ACTIVE_WINDOW").Contains(window)));
        }

        Fold(1);
        Assert.True(XHost.WaitFor(() => Property("WM_STATE").Contains("Iconic")));
        // Shown again for the other tests.
        XHost.Run("xdotool", "windowactivate", "--sync", window);
    }
}
