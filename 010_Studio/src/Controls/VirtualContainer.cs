using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace Studio.Controls;

/// <summary>
/// The flowchart's canvas. It shows only the view models that <see cref="DataObjectsProvider"/>
/// yields (those in or near the viewport): on each <see cref="InvalidateReality"/> a control whose
/// view model left is virtualized and kept for reuse, and a view model that came in gets a
/// control of its kind, taken from the kept ones where one is free.
/// </summary>
public sealed class VirtualContainer : Canvas
{
    private readonly Dictionary<FlowchartItemViewModel, Control> _realized = new();
    private readonly Dictionary<Type, Stack<Control>> _pool = new();

    public Func<IEnumerable<FlowchartItemViewModel>>? DataObjectsProvider { get; set; }

    /// <summary>The controls that show a view model now.</summary>
    public IEnumerable<Control> RealizedItems => _realized.Values;

    public Canvas GetCanvas() => this;

    public void InvalidateReality()
    {
        var wanted = DataObjectsProvider?.Invoke().ToHashSet() ?? new HashSet<FlowchartItemViewModel>();

        foreach (var (viewModel, control) in _realized.Where(x => !wanted.Contains(x.Key)).ToList())
        {
            _realized.Remove(viewModel);
            ((IFlowchartItem)control).SetVirtualizedState();
            Pool(control.GetType()).Push(control);
        }

        foreach (var viewModel in wanted.Where(x => !_realized.ContainsKey(x)))
        {
            var type = ControlTypeFor(viewModel);
            if (type is null)
                continue;

            var pool = Pool(type);
            var control = pool.Count > 0 ? pool.Pop() : (Control)Activator.CreateInstance(type)!;
            if (control.Parent is null)
                Children.Add(control);
            _realized[viewModel] = control;
            ((IFlowchartItem)control).SetRealizedState(viewModel);
        }
    }

    private Stack<Control> Pool(Type type)
    {
        if (!_pool.TryGetValue(type, out var pool))
            _pool[type] = pool = new Stack<Control>();
        return pool;
    }

    private static Type? ControlTypeFor(FlowchartItemViewModel viewModel) => viewModel switch
    {
        ContainerNodeViewModel => typeof(ContainerNode),
        CommentNodeViewModel => typeof(CommentNode),
        SingleNodeViewModel { Step: null } => typeof(StartNode),
        SingleNodeViewModel => typeof(SingleNode),
        NodeConnectorViewModel => typeof(NodeConnector),
        ArrowConnectorViewModel => typeof(ArrowConnector),
        ArrowViewModel => typeof(FlowchartArrow),
        _ => null
    };
}
