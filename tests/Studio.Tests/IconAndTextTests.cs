using System.Collections;
using System.Globalization;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Settings;
using Studio.ViewModels;
using Studio.Views.ProjectScreen.Panels;
using Xunit;

namespace Studio.Tests;

public class IconAndTextTests
{
    /// <summary>
    /// Each icon the project screen (its project tree's buttons among them) and the XPath editor show gets its shape
    /// from the App's styles (StudioStyles.axaml).
    /// </summary>
    [AvaloniaFact]
    public async Task Every_icon_of_the_project_screen_and_the_XPath_editor_has_a_shape()
    {
        var folder = Directory.CreateTempSubdirectory("studio-icons-").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/ValvRun/samples/main.evvivio"),
            Path.Combine(folder, "main.evvivio"));
        var window = StudioStart.CreateMainWindow();
        window.Show();
        var main = (MainViewModel)window.DataContext!;
        await main.WelcomeScreenViewModel.Open(Path.Combine(folder, "main.evvivio"));
        ApplicationSettings.Default.RecentFiles.Clear();
        ApplicationSettings.Default.Save();
        var editor = new Window { Content = new XPathPropertyEditorView() };
        editor.Show();
        Dispatcher.UIThread.RunJobs();

        var icons = window.GetVisualDescendants().Concat(editor.GetVisualDescendants()).OfType<PathIcon>().ToList();
        Assert.Contains(icons, icon => icon.Classes.Contains("nugetmaster"));
        Assert.Contains(icons, icon => icon.Classes.Contains("eyeOpen"));
        // The menu's Master item reads "Not connected", with the offline mark, before any connection.
        var master = ((Studio.Views.MainWindow)window).MasterConnectionHamburgerItem;
        Assert.Equal(Localization.UIElements.WelcomeScreen_MasterStatus_NotConnected, master.Content);
        Assert.Contains(icons, icon => icon == master.Icon && icon.Classes.Contains("offline"));
        Assert.All(icons, icon => Assert.True(icon.Data != null, string.Join(" ", icon.Classes)));
        editor.Close();
        // The new project of the folder is saved, so closing asks nothing.
        await main.Save.Execute();
        window.Close();
    }

    /// <summary>
    /// No text is only the words of its key's role (a title "Title", a button "Action", a tooltip "Tool tip").
    /// </summary>
    [Fact]
    public void No_text_repeats_the_role_of_its_key()
    {
        var roles = new[] { "Title", "Action", "ToolTip", "Tooltip", "TextBlock", "CheckBox", "Window", "Caption" };
        foreach (var resources in new[] { Localization.UIElements.ResourceManager, Localization.Messages.ResourceManager })
        {
            foreach (DictionaryEntry entry in resources.GetResourceSet(CultureInfo.InvariantCulture, true, true)!)
            {
                var role = ((string)entry.Key).Split('_')[^1];
                var words = Regex.Replace(role, "(?<=[a-z])(?=[A-Z])", " ");
                Assert.False(roles.Contains(role) && string.Equals(words, (string)entry.Value!, StringComparison.OrdinalIgnoreCase),
                    $"{entry.Key}: {entry.Value}");
            }
        }
    }
}
