using System.Numerics;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using UI.DragDrop;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using VALVINOR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes.Containers;

/// <summary>
/// A step with children (a condition, a loop, a branch, the script's root). It holds its child
/// nodes under a header and grows to fit them; collapsed, it shows only the header. The root is
/// not drawn: it holds the start node and the script's top-level steps.
/// </summary>
public sealed partial class ContainerNodeViewModel : NodeViewModel
{
    public const float DefaultHeaderHeight = 40;
    public const float Padding = 20;
    public const float Spacing = 40;
    public const float MinWidth = 240;

    private readonly List<NodeViewModel> _childNodes = new();

    public ContainerNodeViewModel(ContainerNodeViewModel? parent, AbstractStep step, FlowchartViewModel flowchart)
        : base(parent, step, flowchart)
    {
        if (parent is null)
            flowchart.RootNode = this;

        IsExpanded = step.IsExpanded;
        ValidateDragOverCommand = ReactiveCommand.Create<StepDragData>(data => IsDragOverValid = CanTake(data, _childNodes.Count));
        DropStepCommand = ReactiveCommand.CreateFromTask<StepDragData>(DropStepsAsync);

        this.WhenAnyValue(x => x.IsExpanded)
            .Subscribe(isExpanded =>
            {
                step.IsExpanded = isExpanded;
                UpdateExpansion();
            });
    }

    public bool IsRoot => ParentContainerNode is null;
    public float HeaderHeight => IsRoot ? 0 : DefaultHeaderHeight;
    public IReadOnlyList<NodeViewModel> ChildNodes => _childNodes;

    /// <summary>The root's start node, whose arrow leads to the first step.</summary>
    public SingleNodeViewModel? StartNode { get; private set; }

    /// <summary>The connector whose arrow leads to the first child.</summary>
    public NodeConnectorViewModel? FirstChildConnector => IsRoot ? StartNode?.OutConnector : HeaderConnector;

    public InternalContainerHeaderConnectorViewModel? HeaderConnector { get; private set; }

    /// <summary>Whether the dragged steps may be dropped into this container (IsDragOverValid).</summary>
    public ReactiveCommand<StepDragData, Unit> ValidateDragOverCommand { get; }

    /// <summary>Puts the dragged steps into this container, where they were dropped.</summary>
    public ReactiveCommand<StepDragData, Unit> DropStepCommand { get; }

    [Reactive] public partial bool IsExpanded { get; set; }
    [Reactive] public partial bool IsDragOver { get; set; }
    [Reactive] public partial bool IsDragOverValid { get; set; }
    [Reactive] public partial bool HasChilds { get; private set; }

    internal override bool Display => !IsRoot;
    internal float ContentLeft => X + Padding;
    internal float ContentTop => Y + HeaderHeight + Padding;

    /// <summary>
    /// Reads the kept position and creates the connectors.
    /// </summary>
    public void Init()
    {
        Vector2 defaultPosition = ParentContainerNode is null ? Vector2.Zero : new Vector2(MinX, MinY);
        InitBounds(defaultPosition, MinWidth, HeaderHeight + 2 * Padding);
        SetZIndex(Level * ZIndexPerLevel);
        CreateConnectors();
    }

    /// <summary>
    /// One node per child step, containers for steps that hold children; the root also gets the
    /// start node.
    /// </summary>
    public async Task GenerateChildNodesRecursiveAsync()
    {
        if (IsRoot)
        {
            StartNode = new SingleNodeViewModel(this, null, _flowchart);
            StartNode.InitBounds(new Vector2(Padding, Padding), SingleNodeViewModel.DefaultWidth / 2, SingleNodeViewModel.DefaultHeight / 2);
            StartNode.SetZIndex(ZIndexPerLevel);
            StartNode.CreateConnectors();
            await StartNode.AddToFlowchartAsync();
        }

        foreach (AbstractStep childStep in Step!.Childs)
        {
            NodeViewModel node = CreateNode(childStep);
            _childNodes.Add(node);
            await node.AddToFlowchartAsync();

            if (node is ContainerNodeViewModel container)
                await container.GenerateChildNodesRecursiveAsync();
        }

        HasChilds = _childNodes.Count > 0;

        if (!IsExpanded)
        {
            foreach (FlowchartItemViewModel item in EnumerateNestedChildItems())
                item.Hide();
        }
    }

    /// <summary>
    /// Stacks the child nodes top down at the left of the content area: those without a kept
    /// position, or all of them when realign is set. Containers then fit their children.
    /// </summary>
    public void RepositionChildNodesRecursive(bool realign)
    {
        // Moving a container stores the positions of its children too, so the unplaced nodes are
        // found first.
        var unplaced = EnumerateNestedChildItems().OfType<NodeViewModel>().Where(x => x.Step?.PositionOnFlowchart is null).ToHashSet();
        Reposition(realign, unplaced);

        if (IsRoot)
            _flowchart.UpdateSize();
    }

    private void Reposition(bool realign, HashSet<NodeViewModel> unplaced)
    {
        float y = IsRoot && StartNode is not null ? StartNode.Y + StartNode.Height + Spacing : ContentTop;

        foreach (NodeViewModel node in _childNodes)
        {
            if (realign || unplaced.Contains(node))
                node.MoveTo(ContentLeft, y);

            if (node is ContainerNodeViewModel container)
                container.Reposition(realign, unplaced);

            y = Math.Max(y, node.Y + node.Height + Spacing);
        }

        FitToChildren(recursive: false);
    }

    /// <summary>
    /// The arrows of this container: from the header (or the start node) to the first child, from
    /// each child to the next, and from each conditional go-to to its target.
    /// </summary>
    public void GenerateArrowsRecursive()
    {
        NodeConnectorViewModel? source = FirstChildConnector;

        foreach (NodeViewModel node in _childNodes)
        {
            if (source is not null)
                AddArrow(source, node);

            foreach (GoToConditionTrueConnectorViewModel goTo in node.Connectors.OfType<GoToConditionTrueConnectorViewModel>())
            {
                NodeViewModel? target = _flowchart.FindStepNode(node.Step!.GoToTargetId);
                if (target is not null)
                    AddArrow(goTo, target);
            }

            if (node is ContainerNodeViewModel container)
                container.GenerateArrowsRecursive();

            source = node.OutConnector;
        }
    }

    /// <summary>
    /// Child nodes and their connectors, all levels down.
    /// </summary>
    public IEnumerable<FlowchartItemViewModel> EnumerateNestedChildItems()
    {
        foreach (NodeViewModel node in StartNode is null ? _childNodes : _childNodes.Prepend(StartNode))
        {
            yield return node;

            foreach (NodeConnectorViewModel connector in node.Connectors)
                yield return connector;

            if (node is ContainerNodeViewModel container)
            {
                foreach (FlowchartItemViewModel item in container.EnumerateNestedChildItems())
                    yield return item;
            }
        }
    }

    internal override void CreateConnectors()
    {
        if (IsRoot)
            return;

        base.CreateConnectors();

        HeaderConnector = new InternalContainerHeaderConnectorViewModel(this, _flowchart);
        AddConnector(HeaderConnector);
    }

    internal override void AddToPosition(float xChange, float yChange)
    {
        base.AddToPosition(xChange, yChange);

        foreach (NodeViewModel node in _childNodes)
            node.AddToPosition(xChange, yChange);
    }

    internal override void Show()
    {
        base.Show();

        if (IsExpanded)
            ShowChildren();
    }

    /// <summary>
    /// Grows or shrinks the container to hold its children with padding, and its parents with it.
    /// A collapsed container is as high as its header.
    /// </summary>
    internal void FitToChildren(bool recursive = true)
    {
        if (!IsRoot)
        {
            float right = X + MinWidth;
            float bottom = ContentTop + Padding;

            foreach (NodeViewModel node in _childNodes)
            {
                right = Math.Max(right, node.X + node.Width + Padding);
                bottom = Math.Max(bottom, node.Y + node.Height + Padding);
            }

            float width = right - X;
            float height = IsExpanded ? bottom - Y : HeaderHeight;

            if (width != Width || height != Height)
                ResizeTo(width, height);
        }

        HasChilds = _childNodes.Count > 0;

        if (recursive)
            ParentContainerNode?.FitToChildren();
    }

    /// <summary>
    /// The index among the children at which something dropped at a height goes: after every child
    /// whose middle lies above it.
    /// </summary>
    internal int IndexAt(float y) => _childNodes.Count(x => x.Y + x.Height / 2 < y);

    internal void InsertChild(int index, NodeViewModel node)
    {
        _childNodes.Insert(Math.Clamp(index, 0, _childNodes.Count), node);
        node.ParentContainerNode = this;
        FitToChildren();
    }

    internal void RemoveChild(NodeViewModel node)
    {
        _childNodes.Remove(node);
        FitToChildren();
    }

    private bool CanTake(StepDragData data, int index) =>
        IsExpanded && data.Steps.Count > 0 && data.Steps.All(x => FlowchartViewModel.CanPlace(Step!, index, x));

    /// <summary>
    /// Steps dragged from the flowchart move with their nodes; new steps (from the activity panel)
    /// are inserted and get nodes. They go where they were dropped, or else at the end.
    /// </summary>
    private async Task DropStepsAsync(StepDragData data)
    {
        int index = IndexAt(data.DropPositionOnFlowchart.Y);

        if (!CanTake(data, index))
        {
            index = _childNodes.Count;

            if (!CanTake(data, index))
                return;
        }

        Vector2 position = data.DropPositionOnFlowchart;

        foreach (AbstractStep step in data.Steps)
        {
            NodeViewModel? node = _flowchart.FindStepNode(step);

            if (node is not null)
            {
                _flowchart.MoveNode(node, this, index);
            }
            else
            {
                Step!.Insert(index, new[] { step });
                step.SetFlowchartStepPosition(position);
                node = CreateNode(step);
                InsertChild(Step.Childs.IndexOf(step), node);
                await node.AddToFlowchartAsync();

                if (node is ContainerNodeViewModel container)
                {
                    await container.GenerateChildNodesRecursiveAsync();
                    container.RepositionChildNodesRecursive(false);
                }
            }

            node.SetPosition(position.X, position.Y);
            position.Y = node.Y + node.Height + Spacing;
            index = Step!.Childs.IndexOf(step) + 1;
        }

        _flowchart.RebuildArrows();
    }

    private NodeViewModel CreateNode(AbstractStep step)
    {
        NodeViewModel node;

        if (step is CommentStep commentStep)
        {
            node = new CommentNodeViewModel(this, commentStep, _flowchart);
            node.InitBounds(new Vector2(ContentLeft, ContentTop), SingleNodeViewModel.DefaultWidth, SingleNodeViewModel.DefaultHeight);
        }
        else if (step.CanHasChilds)
        {
            var container = new ContainerNodeViewModel(this, step, _flowchart);
            container.Init();
            return container;
        }
        else
        {
            node = new SingleNodeViewModel(this, step, _flowchart);
            node.InitBounds(new Vector2(ContentLeft, ContentTop), SingleNodeViewModel.DefaultWidth, SingleNodeViewModel.DefaultHeight);
        }

        node.SetZIndex((Level + 1) * ZIndexPerLevel);
        node.CreateConnectors();
        return node;
    }

    private void AddArrow(NodeConnectorViewModel source, NodeViewModel target)
    {
        var arrow = new ArrowViewModel(source, target, _flowchart, isEndBeingDragged: false);
        _ = arrow.AddToFlowchartAsync();
        arrow.Hide();
    }

    private void UpdateExpansion()
    {
        if (IsRoot || Width == 0)
            return;

        if (IsExpanded)
            ShowChildren();
        else
        {
            foreach (FlowchartItemViewModel item in EnumerateNestedChildItems())
                item.Hide();
        }

        FitToChildren();

        foreach (ArrowViewModel arrow in _flowchart.Items.OfType<ArrowViewModel>())
        {
            if (IsExpanded && arrow.StartArrowConnector.AttachedNode?.IsVisible != false && arrow.EndArrowConnector.AttachedNode?.IsVisible != false)
                arrow.Show();
            else if (!IsExpanded)
                arrow.Hide();
        }
    }

    private void ShowChildren()
    {
        foreach (NodeViewModel node in _childNodes)
            node.Show();
    }
}
