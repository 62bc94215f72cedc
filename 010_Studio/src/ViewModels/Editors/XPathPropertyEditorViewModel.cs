using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Activities.Desktop.Core;
using DynamicData.Kernel;
using Images.Core;
using ObsaNex.Extensions;
using ReactiveUI;
using Splat;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Engine;
using VALVINOR.Engine.Exceptions;
using VALVINOR.Logic;
using VALVINOR.XPath;
using VALVINOR.XPath.Errors;
using VisualProvider;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The XPath editor of one step value whose property names a visual provider: it picks an element
/// on the screen (its XPath as nodes and attributes, and a screenshot), checks how many elements the
/// XPath finds and highlights them, picks again keeping what was edited (repair), and edits the
/// nodes and attributes. It works on a copy; accepting writes the copy into the value's XPathSettings.
/// </summary>
public class XPathPropertyEditorViewModel : ReactiveObject, IRoutableViewModel
{
    private const int HighlightDurationMilliseconds = 2000;

    private readonly Lazy<IVisualProviderXPath> _provider;
    private XPathSettings _xPathSettings;
    private ObservableCollection<XPathNode> _selectedNodes = new();
    private XPathAttribute? _selectedAttribute;
    private ReadOnlyCollection<XPathAttributeError>? _contextAnalyzeErrors;
    private bool _isVisualTreeVisible;

    public XPathPropertyEditorViewModel(IScreen hostScreen, StepPropertyValue stepPropertyValue, AbstractStep? step,
        ScriptDocumentViewModel? scriptDocument, Context? scriptContext)
    {
        HostScreen = hostScreen;
        StepPropertyValue = stepPropertyValue;
        Step = step;
        ScriptDocument = scriptDocument;
        ScriptContext = scriptContext;
        _xPathSettings = stepPropertyValue.XPathSettings?.Clone() ?? new XPathSettings();
        _provider = new(() => (IVisualProviderXPath)Activator.CreateInstance(stepPropertyValue.Property.VisualProviderType!)!);

        ChooseElement = ReactiveCommand.CreateFromObservable(() => PickElement().Do(settings =>
        {
            if (settings is not null)
            {
                XPathSettings = settings;
            }
        }).Select(_ => Unit.Default));

        RepairElement = ReactiveCommand.CreateFromObservable(() => PickElement().Do(settings =>
        {
            if (settings is not null)
            {
                XPathSettings = Repair(XPathSettings, settings);
            }
        }).Select(_ => Unit.Default));

        CheckElements = ReactiveCommand.CreateFromTask(Check);

        TakeElementScreenShot = ReactiveCommand.CreateFromTask(async () =>
        {
            var settings = XPathSettings;
            var element = await _provider.Value.GetElementByXPathAsync(Calculate(settings).XPath);
            if (element is not UIElement uiElement)
            {
                CheckedElementsSubject.OnNext(0);
                return;
            }

            using var stream = new MemoryStream();
            Locator.Current.GetRequiredService<IVirtualScreen>().GetScreenshot(uiElement.GetRectangle()).Save(stream);
            settings.SetScreenShotBase64(Convert.ToBase64String(stream.ToArray()));
        });

        var selectedNodeCount = this.WhenAnyValue(vm => vm.SelectedNodes)
            .Select(nodes => nodes.WhenAnyValue(n => n.Count))
            .Switch();

        AddNode = ReactiveCommand.Create(() =>
        {
            var nodes = XPathSettings.Nodes;
            var index = SelectedNodes.Count == 0 ? nodes.Count : SelectedNodes.Max(nodes.IndexOf) + 1;
            nodes.Insert(index, new XPathNode("*", Array.Empty<XPathAttribute>()));
        });
        RemoveNode = ReactiveCommand.Create(() =>
        {
            foreach (var node in SelectedNodes.ToList())
            {
                XPathSettings.Nodes.Remove(node);
            }

            SelectedNodes.Clear();
        }, selectedNodeCount.Select(count => count > 0));
        MoveUp = ReactiveCommand.Create(() => Move(-1), selectedNodeCount.Select(count => count == 1));
        MoveDown = ReactiveCommand.Create(() => Move(1), selectedNodeCount.Select(count => count == 1));
        SwitchEnableXPathNote = ReactiveCommand.Create(() =>
        {
            foreach (var node in SelectedNodes)
            {
                node.IsEnabled = !node.IsEnabled;
            }
        }, selectedNodeCount.Select(count => count > 0));
        AddAttribute = ReactiveCommand.Create(
            () => SelectedNodes[0].Attributes.Add(new XPathAttribute("Name", string.Empty)),
            selectedNodeCount.Select(count => count == 1));
        RemoveAttribute = ReactiveCommand.Create(
            () => { SelectedNodes[0].Attributes.Remove(SelectedAttribute!); },
            selectedNodeCount.CombineLatest(this.WhenAnyValue(vm => vm.SelectedAttribute), (count, attribute) => count == 1 && attribute is not null));

        AcceptChangesCommand = ReactiveCommand.Create(() =>
        {
            StepPropertyValue.Expression = null;
            StepPropertyValue.XPathSettings = XPathSettings.Nodes.Count == 0 ? null : XPathSettings.Clone();
        });

        // A new XPath has not been checked: the count is cleared until the next check.
        CheckedElementsCount = CheckedElementsSubject
            .Merge(this.WhenAnyValue(vm => vm.XPathSettings.XPath).Skip(1).Select(_ => (int?)null))
            .Select(count => count.HasValue ? Optional.Some(count.Value) : Optional<int>.None)
            .Replay(1)
            .RefCount();
    }

    public string UrlPathSegment => nameof(XPathPropertyEditorViewModel);

    public IScreen HostScreen { get; }

    public StepPropertyValue StepPropertyValue { get; }

    public AbstractStep? Step { get; }

    public ScriptDocumentViewModel? ScriptDocument { get; }

    public Context? ScriptContext { get; }

    public XPathSettings XPathSettings
    {
        get => _xPathSettings;
        private set
        {
            this.RaiseAndSetIfChanged(ref _xPathSettings, value);
            SelectedNodes = new ObservableCollection<XPathNode>();
            ContextAnalyzeErrors = null;
        }
    }

    /// <summary>The nodes selected in the list (it allows several).</summary>
    public ObservableCollection<XPathNode> SelectedNodes
    {
        get => _selectedNodes;
        private set => this.RaiseAndSetIfChanged(ref _selectedNodes, value);
    }

    public XPathAttribute? SelectedAttribute
    {
        get => _selectedAttribute;
        set => this.RaiseAndSetIfChanged(ref _selectedAttribute, value);
    }

    /// <summary>What the last check found wrong in the attributes computed from C# code.</summary>
    public ReadOnlyCollection<XPathAttributeError>? ContextAnalyzeErrors
    {
        get => _contextAnalyzeErrors;
        private set => this.RaiseAndSetIfChanged(ref _contextAnalyzeErrors, value);
    }

    /// <summary>The providers here give no browsable tree, so the tree stays hidden.</summary>
    public bool IsVisualTreeAvailable => false;

    public bool IsVisualTreeVisible
    {
        get => _isVisualTreeVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisualTreeVisible, value);
    }

    public object? VisualElementTreeBrowser => null;

    /// <summary>How many elements the last check found; none while the XPath is unchecked.</summary>
    public IObservable<Optional<int>> CheckedElementsCount { get; }

    public ReactiveCommand<Unit, Unit> ChooseElement { get; }

    public ReactiveCommand<Unit, Unit> RepairElement { get; }

    public ReactiveCommand<Unit, int?> CheckElements { get; }

    public ReactiveCommand<Unit, Unit> TakeElementScreenShot { get; }

    public ReactiveCommand<Unit, Unit> AddNode { get; }

    public ReactiveCommand<Unit, Unit> RemoveNode { get; }

    public ReactiveCommand<Unit, Unit> MoveUp { get; }

    public ReactiveCommand<Unit, Unit> MoveDown { get; }

    public ReactiveCommand<Unit, Unit> SwitchEnableXPathNote { get; }

    public ReactiveCommand<Unit, Unit> AddAttribute { get; }

    public ReactiveCommand<Unit, Unit> RemoveAttribute { get; }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public Interaction<VisualSelectorParams, VisualElementData?> SelectVisualElement { get; } = new();

    public Interaction<HighlightOptions, Unit> HighlightElements { get; } = new();

    public Interaction<ReadOnlyCollection<XPathAttributeError>, Unit> ShowAnalyzeError { get; } = new();

    public Interaction<ExpressionArgumentsEditorViewModel, bool?> ShowExpressionArgumentsEditor { get; } = new();

    public Interaction<Unit, bool> ConfirmSwitchEditor { get; } = new();

    public Interaction<Unit, IDisposable> HideWindowInteraction { get; } = new();

    private System.Reactive.Subjects.Subject<int?> CheckedElementsSubject { get; } = new();

    /// <summary>
    /// The picker of the property's provider, with the Studio's windows hidden while it waits; null
    /// when the pick is cancelled or its XPath does not parse.
    /// </summary>
    private IObservable<XPathSettings?> PickElement() =>
        HideWindowInteraction.Handle(Unit.Default)
            .SelectMany(hidden => SelectVisualElement.Handle(new VisualSelectorParams(_provider.Value)).Finally(hidden.Dispose))
            .Select(data => data is null ? null : _provider.Value.ConvertElementDataToXPath(data));

    /// <summary>
    /// Counts the elements the XPath finds (its C# attributes computed first) and highlights them;
    /// null when an attribute does not compute (the errors are shown).
    /// </summary>
    private async Task<int?> Check()
    {
        XPathSettings settings;
        try
        {
            settings = Calculate(XPathSettings);
            ContextAnalyzeErrors = null;
        }
        catch (XPathAttributeCompilationException exception)
        {
            var node = XPathSettings.Nodes.First(n => n.Attributes.Contains(exception.Attribute));
            ContextAnalyzeErrors = new([new XPathAttributeError(node, exception.Attribute, exception.Message)]);
            await ShowAnalyzeError.Handle(ContextAnalyzeErrors);
            CheckedElementsSubject.OnNext(null);
            return null;
        }

        var elements = await _provider.Value.GetElementsByXPathAsync(settings.XPath);
        CheckedElementsSubject.OnNext(elements.Count);
        if (elements.Count > 0)
        {
            await HighlightElements.Handle(new HighlightOptions(elements, HighlightDurationMilliseconds));
        }

        return elements.Count;
    }

    private XPathSettings Calculate(XPathSettings settings) =>
        Coder.CalculateXPathSettings(settings,
            Coder.DefaultNamespaces.Concat(ScriptDocument?.Script.Namespaces ?? Enumerable.Empty<string>()).Distinct(),
            ScriptContext);

    /// <summary>
    /// The newly picked path, keeping the edits of the old one where a node of the same name stands
    /// at the same place: its on/off state, and its attributes (value, operator, state) by name.
    /// </summary>
    private static XPathSettings Repair(XPathSettings old, XPathSettings picked)
    {
        for (var i = 0; i < Math.Min(old.Nodes.Count, picked.Nodes.Count); i++)
        {
            var (oldNode, newNode) = (old.Nodes[i], picked.Nodes[i]);
            if (oldNode.Name != newNode.Name)
            {
                continue;
            }

            newNode.IsEnabled = oldNode.IsEnabled;
            foreach (var attribute in oldNode.Attributes)
            {
                var index = newNode.Attributes.ToList().FindIndex(a => a.Name == attribute.Name);
                if (index >= 0)
                {
                    newNode.Attributes[index] = attribute.Clone();
                }
                else if (attribute.IsCSharpExpression)
                {
                    newNode.Attributes.Add(attribute.Clone());
                }
            }
        }

        return picked;
    }

    private void Move(int offset)
    {
        var nodes = XPathSettings.Nodes;
        var index = nodes.IndexOf(SelectedNodes[0]);
        if (index + offset >= 0 && index + offset < nodes.Count)
        {
            nodes.Move(index, index + offset);
        }
    }

    /// <summary>The elements a check found, to highlight for the given time.</summary>
    public record HighlightOptions(IReadOnlyCollection<IVisualElement> Elements, int HighlightDurationMilliseconds);
}
