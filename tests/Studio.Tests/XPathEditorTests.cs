using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Activities.Desktop.Core;
using Activities.Desktop.Linux;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DesktopLinux.Tests;
using ReactiveUI;
using Studio.Localization;
using Studio.Project;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Enums;
using VisualProvider;
using Studio.Views.ProjectScreen.Panels;
using VALVINOR.Core.Base;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using VALVINOR.XPath;
using Xunit;
using static Engine.Tests.RunHelpers;

namespace Studio.Tests;

/// <summary>
/// The XPath editor over the Linux desktop provider, against gtk3-widget-factory on the
/// accessibility bus that AtSpiHost starts (the X display is DISPLAY).
/// </summary>
[Collection(AtSpiCollection.Name)]
public class XPathEditorTests(AtSpiHost host)
{
    private const string App = $"/application[@Name='{AtSpiHost.AppName}']";

    private static XPathPropertyEditorViewModel Editor(ExecutableStep step)
    {
        var editor = new XPathPropertyEditorViewModel(new PropertyEditorScreenViewModelHost(),
            step.PropertyValues.Single(v => v.PropertyName == "XPath"), step, null, null);
        editor.HideWindowInteraction.RegisterHandler(c => c.SetOutput(Disposable.Empty));
        return editor;
    }

    /// <summary>The app's node, a node switched off (any depth), then the given node.</summary>
    private static void AnywhereInTheApp(XPathPropertyEditorViewModel editor, XPathNode node)
    {
        editor.XPathSettings.Nodes.Add(XPathSettings.TryParse(App, out _)!.Nodes[0]);
        editor.XPathSettings.Nodes.Add(new XPathNode("*", []) { IsEnabled = false });
        editor.XPathSettings.Nodes.Add(node);
    }

    [AvaloniaFact]
    public async Task Check_gives_the_count_of_a_known_xpath_and_none_for_a_missing_element()
    {
        var editor = Editor(Step<GetTextActivity>());
        AnywhereInTheApp(editor, new XPathNode("toggle_button", [new XPathAttribute("Name", "togglebutton")]));
        var view = new XPathPropertyEditorView { ViewModel = editor };
        var window = new Window { Content = view };
        window.Show();

        Assert.Equal(4, await editor.CheckElements.Execute());
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(UIElements.PropertyEditor_FoundedElements_Label + 4, view.visualElementsStatusLabel.Text);

        editor.XPathSettings.Nodes[2].Attributes[0].Value = "no such button";
        Dispatcher.UIThread.RunJobs();
        Assert.False(view.visualElementsStatusLabel.IsVisible);
        Assert.Equal(0, await editor.CheckElements.Execute());
        Dispatcher.UIThread.RunJobs();
        Assert.True(view.visualElementsStatusLabel.IsVisible);
        Assert.Equal(UIElements.PropertyEditor_ElementsNotFound_Label, view.visualElementsStatusLabel.Text);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_label_chosen_by_a_click_is_kept_in_the_step_saved_and_read_by_the_run()
    {
        var getText = Step<GetTextActivity>(("Text", "=text"));
        var script = Script(getText, Step<WriteLog>(("Text", "=\"label: \" + text"))).Var("text", "");
        var editor = Editor(getText);
        editor.SelectVisualElement.RegisterHandler(async c => c.SetOutput(await c.Input.Provider.SelectElementAsync()));
        editor.HighlightElements.RegisterHandler(c => c.SetOutput(Unit.Default));
        var label = (UIElement)AtSpiHost.WaitFor(() => host.Provider.GetElementByXPathAsync($"{App}//label[@Name='Inset']"));
        var rectangle = label.GetRectangle();

        var choose = editor.ChooseElement.Execute().ToTask();
        await Task.Delay(1000);
        using (var click = Process.Start("xdotool", $"mousemove {rectangle.X + rectangle.Width / 2} {rectangle.Y + rectangle.Height / 2} click 1"))
            await click.WaitForExitAsync();
        await choose.WaitAsync(TimeSpan.FromSeconds(20));

        var last = editor.XPathSettings.Nodes[^1];
        Assert.Equal("label", last.Name);
        Assert.Contains(last.Attributes, a => a is { Name: "Name", Value: "Inset" });
        Assert.NotNull(editor.XPathSettings.ScreenShotBase64);
        Assert.Equal(1, await editor.CheckElements.Execute());

        // Repair picks the element again and keeps what was edited: a node switched off.
        editor.XPathSettings.Nodes[1].IsEnabled = false;
        var repair = editor.RepairElement.Execute().ToTask();
        await Task.Delay(1000);
        using (var click = Process.Start("xdotool", $"mousemove {rectangle.X + rectangle.Width / 2} {rectangle.Y + rectangle.Height / 2} click 1"))
            await click.WaitForExitAsync();
        await repair.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.False(editor.XPathSettings.Nodes[1].IsEnabled);
        Assert.Contains("//", editor.XPathSettings.XPath);
        Assert.Equal(1, await editor.CheckElements.Execute());
        await editor.AcceptChangesCommand.Execute();

        var path = Path.Combine(Directory.CreateTempSubdirectory("xpath-").FullName, "label.evvivio");
        new FileSaver(path).SaveScript(script);
        var saved = new FileSaver(path).ReadScript(out var error)!;
        Assert.Null(error);
        Assert.Equal(editor.XPathSettings.XPath, saved.RootStep.Childs[0].PropertyValues.Single(v => v.PropertyName == "XPath").XPathSettings!.XPath);
        var run = Run(saved);
        Assert.Empty(run.Errors);
        Assert.Equal(["label: Inset"], run.Log);
    }

    [AvaloniaFact]
    public async Task The_element_screenshot_is_taken_from_the_screen()
    {
        var editor = Editor(Step<GetTextActivity>());
        AnywhereInTheApp(editor, new XPathNode("label", [new XPathAttribute("Name", "Inset")]));

        await editor.TakeElementScreenShot.Execute();

        var png = Convert.FromBase64String(editor.XPathSettings.ScreenShotBase64!);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
    }

    [AvaloniaFact]
    public void The_step_propertys_element_picker_stores_the_picked_xpath()
    {
        var step = Step<GetTextActivity>();
        var xPath = step.PropertyValues.Single(v => v.PropertyName == "XPath");
        var editor = new StepPropertyValueEditorViewModel(xPath, step, null, null, false, new StudioPlatformOptions());
        editor.HideWindowInteraction.RegisterHandler(c => c.SetOutput(Disposable.Empty));
        editor.ShowVisualElementSelector.RegisterHandler(c =>
            c.SetOutput(new VisualElementData($"{App}/frame/label[@Name='Inset']") { ScreenShotBase64 = "iVBORw0KGgo=" }));

        editor.SelectUiOrWebElement.Execute().Subscribe();

        Assert.Equal(StepPropertyValueDataType.XPath, xPath.DataType);
        Assert.Equal($"{App}/frame/label[@Name='Inset']", xPath.XPathSettings!.XPath);
        Assert.Equal("iVBORw0KGgo=", xPath.XPathSettings.ScreenShotBase64);
    }

    [AvaloniaFact]
    public void Nodes_and_attributes_are_added_moved_and_removed()
    {
        var editor = Editor(Step<GetTextActivity>());
        var nodes = editor.XPathSettings.Nodes;
        nodes.Add(new XPathNode("application", [new XPathAttribute("Name", "a")]));
        nodes.Add(new XPathNode("frame", []));
        Assert.False(editor.MoveUp.CanExecute.FirstAsync().Wait());

        editor.SelectedNodes.Add(nodes[0]);
        editor.AddNode.Execute().Subscribe();
        Assert.Equal("/application[@Name='a']/*/frame", editor.XPathSettings.XPath);

        editor.SelectedNodes.Clear();
        editor.SelectedNodes.Add(nodes[2]);
        editor.MoveUp.Execute().Subscribe();
        editor.AddAttribute.Execute().Subscribe();
        nodes[1].Attributes[0].Value = "main";
        Assert.Equal("/application[@Name='a']/frame[@Name='main']/*", editor.XPathSettings.XPath);

        editor.SelectedAttribute = nodes[1].Attributes[0];
        editor.RemoveAttribute.Execute().Subscribe();
        editor.SelectedNodes.Add(nodes[2]);
        editor.RemoveNode.Execute().Subscribe();
        Assert.Equal("/application[@Name='a']", editor.XPathSettings.XPath);
    }

    private sealed class PropertyEditorScreenViewModelHost : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
