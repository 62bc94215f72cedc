/*
 * A resizable flowchart node that resizes through four corner Thumb parts and keeps its view
 * model's size in step. A resize runs in three stages. DragStarted freezes the current size as
 * explicit Width and Height and records limits. Each corner's DragDelta then moves the top or left
 * edge through the RepositionBehavior offsets and changes Width and Height, keeping MinWidth and
 * MinHeight. DragCompleted ends the resize. While IsResizing is set, size changes go to the view
 * model through SetSize, and Node forwards position changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls;

[TemplatePart(Name = TopLeftResizeThumbPartName, Type = typeof(Thumb))]
[TemplatePart(Name = TopRightResizeThumbPartName, Type = typeof(Thumb))]
[TemplatePart(Name = BottomLeftResizeThumbPartName, Type = typeof(Thumb))]
[TemplatePart(Name = BottomRightResizeThumbPartName, Type = typeof(Thumb))]
public class SingleNode : Node<SingleNodeViewModel>
{
    private const string TopLeftResizeThumbPartName = "PART_TopLeftResizeThumb";
    private const string TopRightResizeThumbPartName = "PART_TopRightResizeThumb";
    private const string BottomLeftResizeThumbPartName = "PART_BottomLeftResizeThumb";
    private const string BottomRightResizeThumbPartName = "PART_BottomRightResizeThumb";

    private Thumb? _topLeftResizeThumb;
    private Thumb? _topRightResizeThumb;
    private Thumb? _bottomLeftResizeThumb;
    private Thumb? _bottomRightResizeThumb;

    private double _dragWidth;
    private double _dragHeight;
    private double _dragMaxX;
    private double _dragMaxY;

    public SingleNode()
    {
        // The node itself refuses drag-and-drop data.
        DragDrop.SetAllowDrop(this, false);

        // Registers Node's double-click handling for pointer presses on this control.
        AddHandler(PointerPressedEvent, HandlePreviewMouseDown);
    }

    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);

        _topLeftResizeThumb     = e.NameScope.Find<Thumb>(TopLeftResizeThumbPartName);
        _topRightResizeThumb    = e.NameScope.Find<Thumb>(TopRightResizeThumbPartName);
        _bottomLeftResizeThumb  = e.NameScope.Find<Thumb>(BottomLeftResizeThumbPartName);
        _bottomRightResizeThumb = e.NameScope.Find<Thumb>(BottomRightResizeThumbPartName);
    }

    private protected override void OnActivate(CompositeDisposable d)
    {
        base.OnActivate(d);

        SizeChanged += HandelSizeChanged;
        // The thumb handlers are attached on every activation and removed in OnDeactivate, so each
        // activation has exactly one set.
        SetResizeThumbsBindings();

        if (_descriptionPresenter is not null && _flowchart is not null)
        {
            // Single nodes take their header look from the flowchart's SingleNodeHeaderTemplate,
            // applied to the presenter that shows the step.
            _descriptionPresenter.ContentTemplate = _flowchart.SingleNodeHeaderTemplate;
        }
    }

    private protected override void OnDeactivate()
    {
        base.OnDeactivate();

        SizeChanged -= HandelSizeChanged;
        RemoveResizeThumbsBindings();
    }

    private protected override void ViewModelPropertyChanged(SingleNodeViewModel viewModel, System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.ViewModelPropertyChanged(viewModel, e);
    }

    /// <summary>
    /// The base applies position, and the size is applied here only when the bounds event reports a
    /// size change.
    /// </summary>
    private protected override void UpdateBounds(SingleNodeViewModel viewModel, BoundsChangedEventArgs e)
    {
        base.UpdateBounds(viewModel, e);

        if (!e.IsSizeChanged)
        {
            return;
        }

        Width  = viewModel.Width;
        Height = viewModel.Height;
    }

    [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
    private protected override void SyncPropertiesWithViewModel(SingleNodeViewModel viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);

        // A width of zero or less leaves the control's width alone. Values are compared to two
        // decimals, so 120.004 versus 120.001 (both 120.00) causes no reassignment. MaxWidth is
        // cleared first so the new width is not capped.
        if (viewModel.Width > 0)
        {
            if (Math.Round(viewModel.Width, 2) != Math.Round(Bounds.Width, 2))
            {
                MaxWidth = double.PositiveInfinity;
                Width    = viewModel.Width;
            }
        }

        if (viewModel.Height > 0)
        {
            if (Math.Round(viewModel.Height, 2) != Math.Round(Bounds.Height, 2))
            {
                MaxHeight = double.PositiveInfinity;
                Height    = viewModel.Height;
            }
        }
    }

    private void HandelSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Only size changes made during a resize are reported, so layout-driven size changes do
        // not overwrite the model size.
        if (IsResizing)
        {
            ViewModel.SetSize((float)Bounds.Width, (float)Bounds.Height);
        }
    }

    private void SetResizeThumbsBindings()
    {
        // Handlers are attached only when all four thumbs exist; a template missing any of them
        // gets no resize handling.
        if (_topLeftResizeThumb is not null
            && _topRightResizeThumb is not null
            && _bottomLeftResizeThumb is not null
            && _bottomRightResizeThumb is not null)
        {
            _topLeftResizeThumb.DragStarted     += HandleDragStarted;
            _topRightResizeThumb.DragStarted    += HandleDragStarted;
            _bottomLeftResizeThumb.DragStarted  += HandleDragStarted;
            _bottomRightResizeThumb.DragStarted += HandleDragStarted;

            _topLeftResizeThumb.DragDelta     += HandleTopLeftDragDelta;
            _topRightResizeThumb.DragDelta    += HandleTopRightDragDelta;
            _bottomLeftResizeThumb.DragDelta  += HandleBottomLeftDragDelta;
            _bottomRightResizeThumb.DragDelta += HandleBottomRightDragDelta;

            _topLeftResizeThumb.DragCompleted     += HandleDragCompleted;
            _topRightResizeThumb.DragCompleted    += HandleDragCompleted;
            _bottomLeftResizeThumb.DragCompleted  += HandleDragCompleted;
            _bottomRightResizeThumb.DragCompleted += HandleDragCompleted;
        }
    }

    private void RemoveResizeThumbsBindings()
    {
        if (_topLeftResizeThumb is not null
            && _topRightResizeThumb is not null
            && _bottomLeftResizeThumb is not null
            && _bottomRightResizeThumb is not null)
        {
            _topLeftResizeThumb.DragStarted     -= HandleDragStarted;
            _topRightResizeThumb.DragStarted    -= HandleDragStarted;
            _bottomLeftResizeThumb.DragStarted  -= HandleDragStarted;
            _bottomRightResizeThumb.DragStarted -= HandleDragStarted;

            _topLeftResizeThumb.DragDelta     -= HandleTopLeftDragDelta;
            _topRightResizeThumb.DragDelta    -= HandleTopRightDragDelta;
            _bottomLeftResizeThumb.DragDelta  -= HandleBottomLeftDragDelta;
            _bottomRightResizeThumb.DragDelta -= HandleBottomRightDragDelta;

            _topLeftResizeThumb.DragCompleted     -= HandleDragCompleted;
            _topRightResizeThumb.DragCompleted    -= HandleDragCompleted;
            _bottomLeftResizeThumb.DragCompleted  -= HandleDragCompleted;
            _bottomRightResizeThumb.DragCompleted -= HandleDragCompleted;
        }
    }

    private void HandleDragStarted(object? sender, VectorEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        IsResizing            = true;
        ViewModel.IsResizing = true;

        // Pinning Width and Height to the current bounds and clearing the maximums turns a
        // layout-decided size into a fixed one that deltas can change.
        Width     = Bounds.Width;
        Height    = Bounds.Height;
        MaxWidth  = double.PositiveInfinity;
        MaxHeight = double.PositiveInfinity;

        // The furthest the left or top edge may move while keeping MinWidth or MinHeight. For
        // example, XOffset 100, width 200 and MinWidth 50 give 250. These values are fixed for the
        // whole drag because the opposite edge stays in place.
        _dragMaxX = RepositionBehavior.XOffset + Bounds.Width - MinWidth;
        _dragMaxY = RepositionBehavior.YOffset + Bounds.Height - MinHeight;

        // Running totals that the DragDelta handlers change, instead of reading Bounds, which may
        // lag until layout runs.
        _dragWidth  = Bounds.Width;
        _dragHeight = Bounds.Height;
    }

    private void HandleTopLeftDragDelta(object? sender, VectorEventArgs e)
    {
        // The top-left corner moves both edges, so width and height shrink by exactly the clamped
        // amount the edge moved. For example, XOffset 100, width 200, _dragMaxX 250 and a delta of
        // +200: x clamps to 250, xDiff is 150 and the width becomes 50.
        double x = Math.Clamp(RepositionBehavior.XOffset + e.Vector.X, RepositionBehavior.MinXOffset, _dragMaxX);
        double y = Math.Clamp(RepositionBehavior.YOffset + e.Vector.Y, RepositionBehavior.MinYOffset, _dragMaxY);

        double xDiff = x - RepositionBehavior.XOffset;
        double yDiff = y - RepositionBehavior.YOffset;

        _dragWidth  = Math.Clamp(_dragWidth - xDiff, MinWidth, double.PositiveInfinity);
        _dragHeight = Math.Clamp(_dragHeight - yDiff, MinHeight, double.PositiveInfinity);

        RepositionBehavior.XOffset = x;
        RepositionBehavior.YOffset = y;
        Width                      = _dragWidth;
        Height                     = _dragHeight;

        // Forces a layout pass so Bounds matches the new size before the next delta arrives.
        UpdateLayout();
    }

    private void HandleTopRightDragDelta(object? sender, VectorEventArgs e)
    {
        // Only the top edge moves here, and the right edge follows the pointer by growing the
        // width directly.
        double y = Math.Clamp(RepositionBehavior.YOffset + e.Vector.Y, RepositionBehavior.MinYOffset, _dragMaxY);
        double yDiff = y - RepositionBehavior.YOffset;

        _dragWidth  = Math.Clamp(_dragWidth + e.Vector.X, MinWidth, double.PositiveInfinity);
        _dragHeight = Math.Clamp(_dragHeight - yDiff, MinHeight, double.PositiveInfinity);

        RepositionBehavior.YOffset = y;
        Width                      = _dragWidth;
        Height                     = _dragHeight;

        UpdateLayout();
    }

    private void HandleBottomLeftDragDelta(object? sender, VectorEventArgs e)
    {
        // The left edge is clamped between the minimum offset and _dragMaxX, and width changes by the clamped move.
        double x = Math.Clamp(RepositionBehavior.XOffset + e.Vector.X, RepositionBehavior.MinXOffset, _dragMaxX);
        double xDiff = x - RepositionBehavior.XOffset;

        _dragWidth  = Math.Clamp(_dragWidth - xDiff, MinWidth, double.PositiveInfinity);
        _dragHeight = Math.Clamp(_dragHeight + e.Vector.Y, MinHeight, double.PositiveInfinity);

        RepositionBehavior.XOffset = x;
        Width                      = _dragWidth;
        Height                     = _dragHeight;

        UpdateLayout();
    }

    private void HandleBottomRightDragDelta(object? sender, VectorEventArgs e)
    {
        // Neither top nor left moves, so the offsets are untouched and width and height follow the
        // pointer, with only the minimums as a floor.
        _dragWidth  = Math.Clamp(_dragWidth + e.Vector.X, MinWidth, double.PositiveInfinity);
        _dragHeight = Math.Clamp(_dragHeight + e.Vector.Y, MinHeight, double.PositiveInfinity);

        Width  = _dragWidth;
        Height = _dragHeight;
    }

    private void HandleDragCompleted(object? sender, VectorEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        // Clearing IsResizing stops SizeChanged and position changes from being sent to the view
        // model after the resize.
        IsResizing            = false;
        ViewModel.IsResizing = false;
    }
}
