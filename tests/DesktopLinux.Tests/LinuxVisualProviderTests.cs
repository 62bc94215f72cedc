using System.Diagnostics;
using System.Reflection;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using VisualProvider;
using Xunit;

namespace DesktopLinux.Tests;

[Collection(AtSpiCollection.Name)]
public class LinuxVisualProviderTests(AtSpiHost host)
{
    private const string App = $"/application[@Name = '{AtSpiHost.AppName}']";
    private const string ToggleButton = $"{App}//toggle_button[@Name='togglebutton']";
    private const string Entry = $"{App}//filler[@Index='4']/text";

    /// <summary>
    /// AT-SPI gives the states as a 64-bit set in two words; CHECKED is bit 4, FOCUSED bit 12.
    /// </summary>
    private static bool HasState(LinuxUIElement element, int state) =>
        (element.GetStateAsync().GetAwaiter().GetResult()[state / 32] & (1u << (state % 32))) != 0;

    private LinuxUIElement Find(string xpath) =>
        (LinuxUIElement)AtSpiHost.WaitFor(() => host.Provider.GetElementByXPathAsync(xpath));

    [Fact]
    public async Task The_app_is_among_the_roots()
    {
        var roots = await host.Provider.GetVisualTreeRootsAsync();

        Assert.Contains(roots.Cast<UIElement>(), root => root.GetText() == AtSpiHost.AppName);
    }

    [Fact]
    public void A_button_found_by_xpath_has_its_name_and_lies_inside_the_window()
    {
        var button = Find($"{App}//push_button[@Name='Sans Regular']");

        Assert.Equal("Sans Regular", button.GetText());
        var rectangle = button.GetRectangle();
        Assert.False(rectangle.IsEmpty);
        Assert.True(((UIElement)host.App).GetRectangle().Contains(rectangle));
    }

    [Fact]
    public async Task All_elements_found_by_xpath_are_returned()
    {
        var buttons = await host.Provider.GetElementsByXPathAsync(ToggleButton);

        Assert.Equal(4, buttons.Count);
        Assert.All(buttons.Cast<UIElement>(), button => Assert.Equal("togglebutton", button.GetText()));
    }

    [Fact]
    public async Task An_xpath_that_matches_nothing_gives_null()
    {
        Assert.Null(await host.Provider.GetElementByXPathAsync($"{App}//push_button[@Name='no such button']"));
        Assert.Null(await host.Provider.GetElementByXPathAsync("/application[@Name = 'no such app']/frame"));
    }

    [Fact]
    public void Clicking_a_toggle_button_changes_its_state()
    {
        var xpath = $"{ToggleButton}[1]";
        var before = HasState(Find(xpath), 4);

        Find(xpath).Click();

        Assert.NotEqual(before, HasState(Find(xpath), 4));
    }

    [Fact]
    public void Focusing_an_entry_gives_it_the_focus()
    {
        Find(Entry).Focus();

        Assert.True(HasState(Find(Entry), 12));
        // A button is only focused, not pressed.
        var toggle = $"{ToggleButton}[1]";
        var before = HasState(Find(toggle), 4);
        Find(toggle).Focus();
        Assert.Equal(before, HasState(Find(toggle), 4));
    }

    [Fact]
    public void Typed_text_shows_in_the_entry()
    {
        Find(Entry).EnterText("typed ");

        Assert.StartsWith("typed entry", Find(Entry).GetText());
    }

    [Fact]
    public void The_parent_of_an_element_holds_it_among_its_children()
    {
        var button = Find($"{ToggleButton}[1]");

        var siblings = button.GetParent().GetChildElements();

        Assert.Contains(siblings, sibling => sibling.GetXPathToElement() == button.GetXPathToElement());
    }

    [Fact]
    public async Task The_xpath_built_for_an_element_finds_it_again()
    {
        var button = Find($"{App}//push_button[@Name='Sans Regular']");
        var xpath = button.GetXPathToElement();

        var found = await host.Provider.GetElementByXPathAsync(xpath);

        Assert.StartsWith($"/application[@Name='{AtSpiHost.AppName}'", xpath);
        Assert.Equal(xpath, ((UIElement)found!).GetXPathToElement());
        Assert.Equal(button.GetRectangle(), ((UIElement)found).GetRectangle());
    }

    [Fact]
    public async Task The_picker_gives_the_xpath_and_a_screenshot_of_the_clicked_element()
    {
        var label = Find($"{App}//label[@Name='Inset']");
        var rectangle = label.GetRectangle();
        // Read before picking: the pick ends on the D-Bus reader's thread, where a blocking call waits for ever.
        var xpath = label.GetXPathToElement();

        Xdotool("mousemove 0 0");
        var pick = ((IVisualProviderXPath)host.Provider).SelectElementAsync();
        await Task.Delay(1000);
        // The move and the click in one command: the pointer was elsewhere until the click.
        Xdotool($"mousemove {rectangle.X + rectangle.Width / 2} {rectangle.Y + rectangle.Height / 2} click 1");
        var data = await pick.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.NotNull(data);
        Assert.Equal(xpath, data.XPath);
        // The XPath the Studio stores for the pick finds the element again.
        var stored = host.Provider.ConvertElementDataToXPath(data)!.XPath;
        var found = (LinuxUIElement)(await host.Provider.GetElementByXPathAsync(stored))!;
        Assert.Equal(rectangle, await found.GetRectangleAsync());
        var png = Convert.FromBase64String(data.ScreenShotBase64!);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
    }

    /// <summary>
    /// Escape cancels; a click on the bare desktop (the server keeps the pointer in the screen's
    /// bottom right corner, off the app) lands on the root window, which has no parent.
    /// </summary>
    [Theory]
    [InlineData("key Escape")]
    [InlineData("mousemove 10000 10000 click 1")]
    public async Task Escape_or_a_click_on_the_bare_desktop_picks_nothing(string input)
    {
        var pick = ((IVisualProviderXPath)host.Provider).SelectElementAsync();
        await Task.Delay(1000);
        Xdotool(input);

        Assert.Null(await pick.WaitAsync(TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public void A_missing_variable_is_reported()
    {
        var check = typeof(LinuxVisualProvider).GetMethod("CheckEnvironmentVariables", BindingFlags.NonPublic | BindingFlags.Static)!;
        Environment.SetEnvironmentVariable("QT_ACCESSIBILITY", null);
        try
        {
            var error = Assert.Throws<TargetInvocationException>(() => check.Invoke(null, null));

            var notConfigured = Assert.IsType<EnvironmentNotConfiguredException>(error.InnerException);
            Assert.Equal(["QT_ACCESSIBILITY=1"], notConfigured.NotSetVariables);
        }
        finally
        {
            Environment.SetEnvironmentVariable("QT_ACCESSIBILITY", "1");
        }
    }

    private static void Xdotool(string arguments)
    {
        using var process = Process.Start("xdotool", arguments);
        process.WaitForExit();
    }
}
