/*
 * Hosts content inside a templated scroll viewer, pans it while a chosen mouse button is held, and
 * zooms it with Ctrl plus the wheel. The content presenter carries a scale-then-translate render
 * transform. Pan and zoom each rewrite that translate, set the root panel's explicit width and
 * height so the scroll extent covers the moved content, and then set the scroll offsets, so the
 * scroll viewer, root panel, presenter and the two transforms form one shared state that every
 * handler edits together. Negative content margins reserve space left of and above the content
 * origin, and a border is kept around the content plus that space. Until a template supplies the
 * parts, the handlers return early.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaEdit.Utils;

using ReactiveUI;

using Studio.Extensions;

using UI.Flowchart.Models;

namespace Studio.Controls;

// Closer than AvaloniaEdit.Utils, whose Subscribe would otherwise clash with System.Reactive's.
using System;

[TemplatePart(Name = ScrollViewerPartName, Type = typeof(ScrollViewer))]
[TemplatePart(Name = RootPanelPartName, Type = typeof(Panel))]
[TemplatePart(Name = ContentBorderPartName, Type = typeof(Border))]
[TemplatePart(Name = ContentPresenterPartName, Type = typeof(ContentPresenter))]
public sealed class FlowchartScrollDragZoomPanel : ContentControl
{
    private const string ScrollViewerPartName = "PART_ScrollViewer";
    private const string RootPanelPartName = "PART_RootPanel";
    private const string ContentBorderPartName = "PART_ContentBorder";
    private const string ContentPresenterPartName = "PART_ContentPresenter";
    /// <summary>
    /// These two names are looked up inside the scroll viewer's own template, not this control's.
    /// </summary>
    private const string VerticalScrollBarPartName = "PART_VerticalScrollBar";
    private const string HorizontalScrollBarPartName = "PART_HorizontalScrollBar";
    /// <summary>
    /// Gap in pixels left between a viewport edge and the bounds after BringBoundsIntoView scrolls
    /// them in.
    /// </summary>
    private const double BringBoundsIntoViewOffset = 20;
    
    private ScrollViewer? _scrollViewer;
    private Panel? _rootPanel;
    private Border? _contentBorder;
    private ContentPresenter? _contentPresenter;
    private ScrollBar? _verticalScrollBar;
    private ScrollBar? _horizontalScrollBar;
    
    /// <summary>
    /// Created only by InitTransforms. While they are null, the drag, zoom and layout handlers do
    /// nothing.
    /// </summary>
    private ScaleTransform? _contentScaleTransform;
    private TranslateTransform? _contentTranslateTransform;

    /// <summary>
    /// Grab point in scaled units measured from the content origin. It is recorded on press and
    /// subtracted from later pointer positions, so the grabbed spot stays under the pointer.
    /// </summary>
    private Point _dragButtonDownPos;
    /// <summary>
    /// True while either Ctrl key is down; the wheel handler zooms only then.
    /// </summary>
    private bool _isZooming;
    private IDisposable? _ctrlKeyHandlers;
    /// <summary>
    /// Current scale, starting at 1 and changed only by Zoom. Every content size and margin used in
    /// layout is multiplied by it.
    /// </summary>
    private double _zoomLevel = 1;

    public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility));
    public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));
    /// <summary>
    /// Zoom limits and step: each Ctrl-wheel event moves the level by one ZoomStep within
    /// MinZoomLevel and MaxZoomLevel.
    /// </summary>
    public static readonly StyledProperty<double> MinZoomLevelProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(nameof(MinZoomLevel), 0.2);
    public static readonly StyledProperty<double> MaxZoomLevelProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(nameof(MaxZoomLevel), Flowchart.MaxScale);
    public static readonly StyledProperty<double> ZoomStepProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(nameof(ZoomStep), 0.1);
    /// <summary>
    /// A press of either the primary or the secondary drag button starts a pan; by default these
    /// are the middle button and XButton1.
    /// </summary>
    public static readonly StyledProperty<MouseButton> DragButtonProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, MouseButton>(nameof(DragButton), MouseButton.Middle);
    public static readonly StyledProperty<MouseButton> SecondaryDragButtonProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, MouseButton>(nameof(SecondaryDragButton), MouseButton.XButton1);
    /// <summary>
    /// Applied to this control on drag start; a release switches back to the arrow cursor.
    /// </summary>
    public static readonly StyledProperty<Cursor> DragCursorProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, Cursor>(nameof(DragCursor), CustomCursors.GrabCursor);
    public static readonly StyledProperty<bool> IsDraggingProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, bool>(nameof(IsDragging));
    /// <summary>
    /// Both margins are expected to be zero or negative; changing either one shifts the translate,
    /// panel size and scroll offset on that axis.
    /// </summary>
    public static readonly StyledProperty<double> ContentLeftMarginProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(nameof(ContentLeftMargin));
    public static readonly StyledProperty<double> ContentTopMarginProperty = AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(nameof(ContentTopMargin));

    /// <summary>
    /// Gets or sets mode of the horizontal scroll bar.
    /// </summary>
    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
        get => GetValue(HorizontalScrollBarVisibilityProperty);
        set => SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    /// <summary>
    /// Gets or sets mode of the vertical scroll bar.
    /// </summary>
    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    public double MinZoomLevel
    {
        get => GetValue(MinZoomLevelProperty);
        set => SetValue(MinZoomLevelProperty, value);
    }

    public double MaxZoomLevel
    {
        get => GetValue(MaxZoomLevelProperty);
        set => SetValue(MaxZoomLevelProperty, value);
    }

    public double ZoomStep
    {
        get => GetValue(ZoomStepProperty);
        set => SetValue(ZoomStepProperty, value);
    }

    public MouseButton DragButton
    {
        get => GetValue(DragButtonProperty);
        set => SetValue(DragButtonProperty, value);
    }

    public MouseButton SecondaryDragButton
    {
        get => GetValue(SecondaryDragButtonProperty);
        set => SetValue(SecondaryDragButtonProperty, value);
    }

    public Cursor DragCursor
    {
        get => GetValue(DragCursorProperty);
        set => SetValue(DragCursorProperty, value);
    }

    /// <summary>
    /// Set true on press of a drag button and false on its release. While it is true, pointer moves
    /// pan the content and scroll changes raise no event.
    /// </summary>
    public bool IsDragging
    {
        get => GetValue(IsDraggingProperty);
        private set => SetValue(IsDraggingProperty, value);
    }

    /// <summary>
    /// Set true when a pointer is pressed on either scroll bar and false when it is released there.
    /// </summary>
    public bool IsScrolling { get; private set; }

    /// <summary>
    /// Defines the Content's negative left edge. Value of this property must be non-positive.
    /// This property is used for enabling smooth scrolling when content can exist only in negative space.
    /// </summary>
    public double ContentLeftMargin
    {
        get => GetValue(ContentLeftMarginProperty);
        set => SetValue(ContentLeftMarginProperty, value);
    }

    /// <summary>
    /// Defines the Content's negative top edge. Value of this property must be non-positive.
    /// This property is used for enabling smooth scrolling when content can exist only in negative space.
    /// </summary>
    public double ContentTopMargin
    {
        get => GetValue(ContentTopMarginProperty);
        set => SetValue(ContentTopMarginProperty, value);
    }

    public double ZoomLevel => _zoomLevel;

    /// <summary>
    /// Translate of the content presenter in root-panel units, or 0 before the template is applied.
    /// </summary>
    public double ContentXOffset => _contentTranslateTransform?.X ?? 0;

    public double ContentYOffset => _contentTranslateTransform?.Y ?? 0;

    public ScrollViewer? ScrollViewer => _scrollViewer;

    /// <summary>
    /// Raised after each drag step, after each Ctrl-wheel zoom, and after a scroll-viewer scroll
    /// that happens while not dragging.
    /// </summary>
    public event EventHandler? ScrollZoomDragChanged;

    public FlowchartScrollDragZoomPanel()
    {
        PointerPressed += HandlePreviewMouseDown;
        PointerReleased += HandleMouseUp;
        PointerMoved += HandleMouseMove;

        // WhenAnyValue also delivers the current value on subscription. At that point no template
        // is applied, so both handlers return early, and only later margin changes rebase the
        // layout.
        this.WhenAnyValue(x => x.ContentLeftMargin, (double _) => this).Subscribe(x => x.HandleContentNegativeLeftChanged());
        this.WhenAnyValue(x => x.ContentTopMargin, (double _) => this).Subscribe(x => x.HandleContentNegativeTopChanged());
    }
    
    /// <inheritdoc />
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        
        _scrollViewer = e.NameScope.Find<ScrollViewer>(ScrollViewerPartName);
        _rootPanel = e.NameScope.Find<Panel>(RootPanelPartName);
        _contentBorder = e.NameScope.Find<Border>(ContentBorderPartName);
        _contentPresenter = e.NameScope.Find<ContentPresenter>(ContentPresenterPartName);
        // The scroll viewer's template is applied now so its scroll bars exist in its name scope
        // for the two lookups below.
        _scrollViewer?.ApplyTemplate();
        _verticalScrollBar = _scrollViewer?.FindNameScope()?.Find<ScrollBar>(VerticalScrollBarPartName);
        _horizontalScrollBar = _scrollViewer?.FindNameScope()?.Find<ScrollBar>(HorizontalScrollBarPartName);

        if (_scrollViewer is not null)
        {
            // Registered for the tunnel phase so a Ctrl-wheel is seen on its way down to the
            // scroll viewer. The handler marks it handled after zooming.
            _scrollViewer.AddHandler(PointerWheelChangedEvent, HandleScrollViewerPreviewMouseWheel, RoutingStrategies.Tunnel);
            // Scrolls from the scroll bars or the wheel are reported through
            // ScrollZoomDragChanged.
            _scrollViewer.ScrollChanged += HandleScrollViewerScrollChanged;
        }

        if (_verticalScrollBar is not null)
        {
            _verticalScrollBar.PointerPressed += HandleScrollBarMouseDown;
            _verticalScrollBar.PointerReleased += HandleScrollBarMouseUp;
        }

        if (_horizontalScrollBar is not null)
        {
            _horizontalScrollBar.PointerPressed += HandleScrollBarMouseDown;
            _horizontalScrollBar.PointerReleased += HandleScrollBarMouseUp;

        }

        // Runs after the part lookups because InitTransforms needs the content presenter.
        InitTransforms();
    }

    /// <inheritdoc />
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // Class handlers on TopLevel that also receive handled events, so Ctrl is tracked even
        // when a focused control consumes the key. They hold this panel only while it is shown.
        _ctrlKeyHandlers = new CompositeDisposable(
            KeyDownEvent.AddClassHandler<TopLevel>(HandleKeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble, true),
            KeyUpEvent.AddClassHandler<TopLevel>(HandleKeyUp, RoutingStrategies.Direct | RoutingStrategies.Bubble, true));
    }

    /// <inheritdoc />
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // Disposing the composite removes both class handlers; a later attach registers new ones.
        _ctrlKeyHandlers?.Dispose();
    }

    private void InitTransforms()
    {
        if (_contentPresenter is null)
        {
            return;
        }

        // Scale comes first and translate second, so translate values are already in scaled
        // root-panel units and are never multiplied by the zoom. The top-left origin makes the
        // scale grow right and down from the content origin, which the zoom-point math relies on.
        var transformGroup = new TransformGroup();
        _contentScaleTransform = new ScaleTransform();
        _contentTranslateTransform = new TranslateTransform();

        transformGroup.Children.Add(_contentScaleTransform);
        transformGroup.Children.Add(_contentTranslateTransform);
        _contentPresenter.RenderTransform = transformGroup;
        _contentPresenter.RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Relative);

        // Whenever the content's own size changes, the root panel is grown to cover it.
        _contentPresenter.SizeChanged += HandleContentPanelSizeChanged;
    }

    /* Drag logic */

    private void HandlePreviewMouseDown(object? sender, PointerPressedEventArgs e)
    {
        if (_contentTranslateTransform is null)
        {
            return;
        }

        var button = e.GetCurrentPoint(this).Properties.PointerUpdateKind.GetMouseButton();

        if (button == DragButton || button == SecondaryDragButton)
        {
            var contentPresenterMousePos = e.GetPosition(_contentPresenter);
            // The pointer position inside the presenter is in unscaled content units, so it is
            // multiplied by the zoom, and a negative translate is added back as its magnitude.
            // Example: zoom 2, pointer at presenter point (30, 10), translate (50, 0) gives (60,
            // 20).
            _dragButtonDownPos = new Point((contentPresenterMousePos.X * _zoomLevel) - Math.Min(_contentTranslateTransform.X, 0), (contentPresenterMousePos.Y * _zoomLevel) - Math.Min(_contentTranslateTransform.Y, 0));
            IsDragging = true;
            Cursor = DragCursor;
            // Capture keeps move and release events coming to this panel after the pointer leaves
            // it, so the drag still ends when the button is released outside.
            this.CapturePointer(e.Pointer);
        }
    }

    private void HandleMouseUp(object? sender, PointerReleasedEventArgs e)
    {
        var button = e.GetCurrentPoint(this).Properties.PointerUpdateKind.GetMouseButton();

        if (button == DragButton || button == SecondaryDragButton)
        {
            IsDragging = false;
            // The cursor goes to the arrow, not to whatever it was before the drag.
            Cursor = new Cursor(StandardCursorType.Arrow);
            this.ReleasePointerCapture(e.Pointer);
        }
    }

    private void HandleMouseMove(object? sender, PointerEventArgs e)
    {
        if (!IsDragging)
        {
            return;
        }

        // Measured against the scroll viewer, so the position is in viewport units, the frame Drag
        // works in.
        var scrollViewerMousePos = e.GetPosition(_scrollViewer);

        Drag(scrollViewerMousePos);
        ScrollZoomDragChanged?.Invoke(this, EventArgs.Empty);
    }

    /* Zoom logic */

    private void HandleKeyDown(object? sender, KeyEventArgs e)
    {
        if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
        {
            _isZooming = true;
        }
    }

    private void HandleKeyUp(object? sender, KeyEventArgs e)
    {
        if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
        {
            _isZooming = false;
        }
    }

    private void HandleScrollViewerPreviewMouseWheel(object? sender, PointerWheelEventArgs e)
    {
        if (!_isZooming)
        {
            return;
        }

        // Position in unscaled content units; Zoom keeps this point under the pointer.
        var mousePosition = e.GetPosition(_contentPresenter);
        Zoom(e.Delta.Y, mousePosition);
        
        ScrollZoomDragChanged?.Invoke(this, EventArgs.Empty);
        
        e.Handled = true;
    }
    
    private void HandleScrollViewerScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // During a drag the move handler raises the event itself after each step, so scrolls
        // caused by the drag are not reported a second time.
        if (IsDragging)
        {
            return;
        }
        
        ScrollZoomDragChanged?.Invoke(this, EventArgs.Empty);
    }
    
    private void HandleScrollBarMouseDown(object? sender, PointerPressedEventArgs e)
    {
        IsScrolling = true;
    }

    private void HandleScrollBarMouseUp(object? sender, PointerReleasedEventArgs e)
    {
        IsScrolling = false;
    }

    private void HandleContentPanelSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }

        // set child panel size
        var newWidth = _contentTranslateTransform.X + (_contentPresenter.Bounds.Width * _zoomLevel);
        // This only grows the panel, because Math.Max with the current bounds keeps shrinking
        // content from cutting the scroll extent. Example: translate 40 and content width 500 at
        // zoom 1.2 give 640, but a panel already 800 wide stays 800.
        _rootPanel.Width = Math.Max(newWidth, _rootPanel.Bounds.Width);

        var newHeight = _contentTranslateTransform.Y + (_contentPresenter.Bounds.Height * _zoomLevel);
        _rootPanel.Height = Math.Max(newHeight, _rootPanel.Bounds.Height);
    }

    private void HandleContentNegativeLeftChanged()
    {
        if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }
        
        double newTranslateX;
        double newWidth;
        double newHorizontalOffset;
        
        // Position of the negative-space left edge in root-panel units: the translate plus the
        // margin scaled by the zoom.
        var actualContentLeftMargin = _contentTranslateTransform.X + (ContentLeftMargin * _zoomLevel);

        // If the viewport's left edge is at or past that edge, the translate is reset so the edge
        // sits at panel 0, and the offset drops by the same amount, leaving the view unchanged.
        // Example: translate 100, margin -40, zoom 1 and offset 80 give edge 60, new translate 40
        // and new offset 20, so the content origin stays 20 px into the viewport.
        if (_scrollViewer.Offset.X >= actualContentLeftMargin)
        {
            newTranslateX = Math.Abs(ContentLeftMargin) * _zoomLevel;
            // The width covers the shifted scaled content or reaches the viewport's right edge at
            // the new offset, whichever is larger.
            newWidth = Math.Max(newTranslateX + (_contentPresenter.Bounds.Width * _zoomLevel), _scrollViewer.Offset.X + _scrollViewer.Viewport.Width - actualContentLeftMargin);
            newHorizontalOffset = _scrollViewer.Offset.X - actualContentLeftMargin;
        }
        else
        {
            // Otherwise the edge is still inside the view. The translate drops by the offset and
            // the scroll goes to 0, which keeps the content at the same place on screen.
            newTranslateX = _contentTranslateTransform.X - _scrollViewer.Offset.X;
            newWidth = Math.Max(_scrollViewer.Viewport.Width, _contentTranslateTransform.X + (_contentPresenter.Bounds.Width * _zoomLevel));
            newHorizontalOffset = 0;
        }
        
        _contentTranslateTransform.X = newTranslateX;
        _rootPanel.Width = newWidth;
        // The panel is laid out before scrolling so the offset is set against the new extent;
        // against the old, smaller extent it could be cut short.
        _rootPanel.UpdateLayout();
        _scrollViewer.ScrollToHorizontalOffset(newHorizontalOffset);
        _scrollViewer.UpdateLayout();
    }
    
    private void HandleContentNegativeTopChanged()
    {
        if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }
        
        double newTranslateY;
        double newHeight;
        double newVerticalOffset;
        
        // Same steps as the horizontal handler, applied to the vertical axis with the top margin.
        var actualContentTopMargin = _contentTranslateTransform.Y + (ContentTopMargin * _zoomLevel);

        if (_scrollViewer.Offset.Y >= actualContentTopMargin)
        {
            newTranslateY = Math.Abs(ContentTopMargin) * _zoomLevel;
            newHeight = Math.Max(newTranslateY + (_contentPresenter.Bounds.Height * _zoomLevel), _scrollViewer.Offset.Y + _scrollViewer.Viewport.Height - actualContentTopMargin);
            newVerticalOffset = _scrollViewer.Offset.Y - actualContentTopMargin;
        }
        else
        {
            newTranslateY = _contentTranslateTransform.Y - _scrollViewer.Offset.Y;
            newHeight = Math.Max(_scrollViewer.Viewport.Height, _contentTranslateTransform.Y + (_contentPresenter.Bounds.Height * _zoomLevel));
            newVerticalOffset = 0;
        }
        
        _contentTranslateTransform.Y = newTranslateY;
        _rootPanel.Height = newHeight;
        _rootPanel.UpdateLayout();
        _scrollViewer.ScrollToVerticalOffset(newVerticalOffset);
        _scrollViewer.UpdateLayout();
    }

    /// <summary>
    /// Moves content container by the computed value using RenderTransform translate property.
    /// </summary>
    private void Drag(Point scrollViewerMousePos)
    {
        // Gives the viewport position the content origin should take so the grabbed spot stays
        // under the pointer, then shifts it by the non-positive left margin. Example: a grab point
        // 100 px into the content, the pointer at viewport 40 and margin 0 give -60.
        var newX = (scrollViewerMousePos.X - _dragButtonDownPos.X) + ContentLeftMargin;
        var newY = (scrollViewerMousePos.Y - _dragButtonDownPos.Y) + ContentTopMargin;

        AdjustScrollAndContentPosOnDrag(newX, newY);
        // The border is moved after the translate so it follows the content.
        UpdateContentBorderBounds();
    }

    private void AdjustScrollAndContentPosOnDrag(double contentX, double contentY)
    {
        if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }

        double newX, newY, newWidth, newHeight, newHorizontalOffset, newVerticalOffset;

        // The content origin is right of the viewport's left edge. The offset stays, and the
        // translate takes the move, converted to panel units by adding the current offset.
        // Example: offset 0, contentX 50 and margin 0 give translate 50.
        if (contentX > 0)
        {
            var prevHorizontalOffset = _scrollViewer.Offset.X;
            contentX += prevHorizontalOffset;
            newX = contentX + Math.Abs(ContentLeftMargin);
            newWidth = contentX + (_contentPresenter.Bounds.Width * _zoomLevel);
            newHorizontalOffset = prevHorizontalOffset;
        }
        else
        {
            var contentWidth = _contentPresenter.Bounds.Width * _zoomLevel;
            newX = Math.Abs(ContentLeftMargin);
            newWidth = Math.Max(contentWidth, _scrollViewer.Viewport.Width + Math.Abs(contentX));
            newHorizontalOffset = Math.Abs(contentX);
        }

        // The vertical axis follows the same two cases as the horizontal one.
        if (contentY > 0)
        {
            var prevVerticalOffset = _scrollViewer.Offset.Y;
            contentY += prevVerticalOffset;
            newY = contentY + Math.Abs(ContentTopMargin);
            newHeight = contentY + (_contentPresenter.Bounds.Height * _zoomLevel);
            newVerticalOffset = prevVerticalOffset;
        }
        else
        {
            var contentHeight = _contentPresenter.Bounds.Height * _zoomLevel;
            newY = Math.Abs(ContentTopMargin);
            newHeight = Math.Max(contentHeight, _scrollViewer.Viewport.Height + Math.Abs(contentY));
            newVerticalOffset = Math.Abs(contentY);
        }

        // Translate and size come first, then layout, then offsets, so the offsets are set inside
        // the newly sized panel.
        _contentTranslateTransform.X = newX;
        _contentTranslateTransform.Y = newY;
        _rootPanel.Width = newWidth;
        _rootPanel.Height = newHeight;
        _rootPanel.UpdateLayout();
        _scrollViewer.ScrollToHorizontalOffset(newHorizontalOffset);
        _scrollViewer.ScrollToVerticalOffset(newVerticalOffset);
        _scrollViewer.UpdateLayout();
    }

    /// <summary>
    /// Scales content container using RenderTransform scale property.
    /// </summary>
    private void Zoom(double mouseWheelDelta, Point contentPresenterMousePos)
    {
        if (_contentScaleTransform is null)
        {
            return;
        }

        // Kept to measure how far the point under the pointer moves with the new scale.
        var oldZoomLevel = _zoomLevel;

        // Only the sign of the wheel delta matters, and each event moves by one ZoomStep. A step
        // is taken only while the level is below the maximum or above the minimum. With a zero
        // delta or at a limit the level stays the same and the shift is zero.
        // The level is held to the limits, so a sum that rounds a hair short of a limit takes no
        // further step past it.
        if ((_zoomLevel < MaxZoomLevel) && mouseWheelDelta > 0)
        {
            _zoomLevel = Math.Min(_zoomLevel + ZoomStep, MaxZoomLevel);
        }
        else if ((MinZoomLevel < _zoomLevel) && mouseWheelDelta < 0)
        {
            _zoomLevel = Math.Max(_zoomLevel - ZoomStep, MinZoomLevel);
        }

        // Both axes share one level, so the scale stays uniform.
        _contentScaleTransform.ScaleX = _zoomLevel;
        _contentScaleTransform.ScaleY = _zoomLevel;

        // keep the content's position between a scroll in the same place
        var xChange = (contentPresenterMousePos.X) * (oldZoomLevel - _zoomLevel);
        var yChange = (contentPresenterMousePos.Y) * (oldZoomLevel - _zoomLevel);
        
        AdjustScrollAndContentPosOnZoom(xChange, yChange);
        UpdateContentBorderBounds();
    }
    
    private void AdjustScrollAndContentPosOnZoom(double xChange, double yChange)
    {
        if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }
        
        // An axis counts as in positive space when the new translate is negative, or when the
        // viewport's start edge is at or past it. There the shift goes into the scroll offset, and
        // the translate is left alone unless the margin check below moves it.
        bool isInPositiveSpaceX = false;
        bool isInPositiveSpaceY = false;

        double newTranslateX = _contentTranslateTransform.X + xChange;
        double newTranslateY = _contentTranslateTransform.Y + yChange;
        double newHorizontalOffset = _scrollViewer.Offset.X;
        double newVerticalOffset = _scrollViewer.Offset.Y;

        if (newTranslateX < 0 || (_scrollViewer.Offset.X >= newTranslateX))
        {
            isInPositiveSpaceX = true;
        }

        if (newTranslateY < 0 || (_scrollViewer.Offset.Y >= newTranslateY))
        {
            isInPositiveSpaceY = true;
        }

        double newWidth;
        double newHeight;
        double actualNegativeMarginX;
        double actualNegativeMarginY;
        
        if (isInPositiveSpaceX)
        {
            // Subtracting the negative shift raises the offset on zoom-in. The panel must cover
            // the scaled content and reach the viewport's far edge at that offset.
            newHorizontalOffset -= xChange;
            var minWidth = _contentPresenter.Bounds.Width * _zoomLevel;
            var rootWidthWithScrollOffset = newHorizontalOffset + _scrollViewer.Viewport.Width;
            newWidth = Math.Max(minWidth, rootWidthWithScrollOffset);
        }
        else
        {
            // Here the content's left edge lies inside the view, so the shift goes into the
            // translate. If the new width is smaller than the current offset plus the viewport,
            // that excess is also taken off the translate, matching the offset the smaller panel
            // still allows. Example: offset 100, viewport 400 and new width 450 give an excess of
            // 50.
            var marginWidth = newTranslateX + (_contentPresenter.Bounds.Width * _zoomLevel);
            var marginLeftPosWithScrollOffset = _scrollViewer.Offset.X + _scrollViewer.Viewport.Width;
            newWidth = Math.Max(marginWidth, _scrollViewer.Viewport.Width);
            var marginLeftWithoutHorizontalMargin = Math.Max(marginLeftPosWithScrollOffset - newWidth, 0); 
            newTranslateX -= marginLeftWithoutHorizontalMargin;
            _contentTranslateTransform.X = newTranslateX;
        }

        if (isInPositiveSpaceY)
        {
            newVerticalOffset -= yChange;
            var minHeight = _contentPresenter.Bounds.Height * _zoomLevel;
            var rootHeightWithScrollOffset = newVerticalOffset + _scrollViewer.Viewport.Height;
            newHeight = Math.Max(minHeight, rootHeightWithScrollOffset);
        }
        else
        {
            // Same steps as the horizontal case, applied to height and the top edge.
            var marginHeight = newTranslateY + (_contentPresenter.Bounds.Height * _zoomLevel);
            var marginTopPosWithScrollOffset = _scrollViewer.Offset.Y + _scrollViewer.Viewport.Height;
            newHeight = Math.Max(marginHeight, _scrollViewer.Viewport.Height);
            var marginTopWithoutVerticalMargin = Math.Max(marginTopPosWithScrollOffset - newHeight, 0);
            newTranslateY -= marginTopWithoutVerticalMargin;
            _contentTranslateTransform.Y = newTranslateY;
        }

        // Negative-space left edge in panel units. If it falls below 0, the translate, width and
        // offset all move by the deficit, so that space fits in the panel while the view stays
        // put. Example: translate 30, margin -50 and zoom 1 give -20, so each one grows by 20.
        actualNegativeMarginX = _contentTranslateTransform.X + (ContentLeftMargin * _zoomLevel);

        if (actualNegativeMarginX < 0)
        {
            _contentTranslateTransform.X -= actualNegativeMarginX;
            newWidth -= actualNegativeMarginX;
            newHorizontalOffset -= actualNegativeMarginX;
        }

        // The same correction is applied to the top edge.
        actualNegativeMarginY = _contentTranslateTransform.Y + (ContentTopMargin * _zoomLevel);

        if (actualNegativeMarginY < 0)
        {
            _contentTranslateTransform.Y -= actualNegativeMarginY;
            newHeight -= actualNegativeMarginY;
            newVerticalOffset -= actualNegativeMarginY;
        }

        // Size and layout are set before the offsets, as in the drag path.
        _rootPanel.Width = newWidth;
        _rootPanel.Height = newHeight;
        _rootPanel.UpdateLayout();
        _scrollViewer.ScrollToHorizontalOffset(newHorizontalOffset);
        _scrollViewer.ScrollToVerticalOffset(newVerticalOffset);
        _scrollViewer.UpdateLayout();
    }
    
    private void UpdateContentBorderBounds()
    {
        if (_contentBorder is null || _contentPresenter is null || _contentTranslateTransform is null)
        {
            return;
        }
       
        // The border starts at the negative-space edge and spans the content plus the margins, all
        // scaled. It then grows by its own thickness on each side so its stroke lies outside that
        // area. Example: content 200 wide, margin -50, zoom 2 and left and right thickness 1 give
        // width 502.
        var borderTranslateX = _contentTranslateTransform.X + (ContentLeftMargin * _zoomLevel);
        var borderTranslateY = _contentTranslateTransform.Y + (ContentTopMargin * _zoomLevel);
        
        var borderWidth = (_contentPresenter.Bounds.Width + Math.Abs(ContentLeftMargin)) * _zoomLevel;
        var borderHeight = (_contentPresenter.Bounds.Height + Math.Abs(ContentTopMargin)) * _zoomLevel;

        borderTranslateX -= _contentBorder.BorderThickness.Left;
        borderTranslateY -= _contentBorder.BorderThickness.Top;

        borderWidth += _contentBorder.BorderThickness.Left + _contentBorder.BorderThickness.Right;
        borderHeight += _contentBorder.BorderThickness.Top + _contentBorder.BorderThickness.Bottom;

        // A TranslateTransform already on the border is reused; any other transform is replaced by
        // a new one.
        if (_contentBorder.RenderTransform is not TranslateTransform translateTransform)
        {
            translateTransform = new TranslateTransform();
            _contentBorder.RenderTransform = translateTransform;
        }
        
        translateTransform.X = borderTranslateX;
        translateTransform.Y = borderTranslateY;

        _contentBorder.Width = borderWidth;
        _contentBorder.Height = borderHeight;
    }

    public void BringBoundsIntoView(RectangleBounds bounds)
    {
        if (_scrollViewer is null || _contentTranslateTransform is null)
        {
            return;
        }

        var zoom = (float)_zoomLevel;

        // Converts bounds from unscaled content units to root-panel units by scaling first and
        // then adding the translate, the same order as the presenter's transform group.
        var boundsWithZoomAndOffset = new RectangleBounds(
            (bounds.Left * zoom) + (float)_contentTranslateTransform.X,
            (bounds.Top * zoom) + (float)_contentTranslateTransform.Y,
            bounds.Width * zoom,
            bounds.Height * zoom);

        var horizontalOffset = _scrollViewer.Offset.X;
        var verticalOffset = _scrollViewer.Offset.Y;
        
        // Each axis moves only when needed. A start edge before the viewport is brought 20 px
        // inside the start; otherwise an end edge past the viewport is brought 20 px inside the
        // end. Example: offset 0, viewport 400 and right edge 450 give offset 70.
        if (boundsWithZoomAndOffset.Left < _scrollViewer.Offset.X)
        {
            horizontalOffset = boundsWithZoomAndOffset.Left - BringBoundsIntoViewOffset;
        }
        else if (boundsWithZoomAndOffset.Right > (_scrollViewer.Offset.X + _scrollViewer.Viewport.Width))
        {
            horizontalOffset = boundsWithZoomAndOffset.Right - _scrollViewer.Viewport.Width + BringBoundsIntoViewOffset;
        }

        if (boundsWithZoomAndOffset.Top < _scrollViewer.Offset.Y)
        {
            verticalOffset = boundsWithZoomAndOffset.Top - BringBoundsIntoViewOffset;
        }
        else if (boundsWithZoomAndOffset.Bottom > (_scrollViewer.Offset.Y + _scrollViewer.Viewport.Height))
        {
            verticalOffset = boundsWithZoomAndOffset.Bottom - _scrollViewer.Viewport.Height + BringBoundsIntoViewOffset;
        }

        // Both offsets are set even when unchanged, which re-applies the current offset on that
        // axis.
        _scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
        _scrollViewer.ScrollToVerticalOffset(verticalOffset);
    }
}
