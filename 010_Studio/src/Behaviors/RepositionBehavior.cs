/*
 * Moves a control by dragging or by code, using a TranslateTransform that becomes the control's
 * RenderTransform. XOffset and YOffset are styled properties clamped to the Min/Max ranges. Their
 * change handlers write the transform, and the transform's Changed event copies its X and Y back,
 * so the properties and the transform stay in step both ways. A left press on ElementForDragging
 * starts a drag, pointer moves over the attached control update the offsets, and the release ends
 * it. While IsAttached is true, positions near (XAttach, YAttach) snap to that point, and animated
 * moves run one Animation per axis on the transform.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;
using AvaloniaEdit.Utils;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Threading;

namespace Studio.Behaviors
{
    /// <summary>
    /// Behavior for repositioning an element by dragging it.
    /// </summary>
    public sealed class RepositionBehavior : Behavior<Control>
    {
        /// <summary>
        /// Coerced by CoerceXOffset into MinXOffset..MaxXOffset, except while the transform's X is
        /// being animated.
        /// </summary>
        public static readonly StyledProperty<double> XOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(XOffset), 0, coerce: CoerceXOffset);
        /// <summary>
        /// Coerced by CoerceYOffset into MinYOffset..MaxYOffset, except while the transform's Y is
        /// being animated.
        /// </summary>
        public static readonly StyledProperty<double> YOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(YOffset), 0, coerce: CoerceYOffset);
        /// <summary>
        /// Written by SetXOffset and BeginAnimationXOffset, so during an animation it already holds
        /// the destination while XOffset follows the moving value.
        /// </summary>
        public static readonly StyledProperty<double> TargetXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(TargetXOffset), 0);
        public static readonly StyledProperty<double> TargetYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(TargetYOffset), 0);
        public static readonly StyledProperty<double> MinXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(MinXOffset), 0);
        public static readonly StyledProperty<double> MinYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(MinYOffset), 0);
        /// <summary>
        /// Defaults to positive infinity, so XOffset has no upper clamp until one is set.
        /// </summary>
        public static readonly StyledProperty<double> MaxXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(MaxXOffset), double.PositiveInfinity);
        public static readonly StyledProperty<double> MaxYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(MaxYOffset), double.PositiveInfinity);
        /// <summary>
        /// Defaults to false; if neither axis is allowed, press, release, enter and StartDragging
        /// do nothing.
        /// </summary>
        public static readonly StyledProperty<bool> AllowDragOnXAxisProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(nameof(AllowDragOnXAxis));
        public static readonly StyledProperty<bool> AllowDragOnYAxisProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(nameof(AllowDragOnYAxis));
        public static readonly StyledProperty<bool> IsDraggingProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(nameof(IsDragging));
        public static readonly StyledProperty<Control?> ElementForDraggingProperty = AvaloniaProperty.Register<RepositionBehavior, Control?>(nameof(ElementForDragging), default);
        /// <summary>
        /// Read only once, in the constructor, when the key frames are built.
        /// </summary>
        public static readonly StyledProperty<KeySpline> AnimationKeySplineProperty = AvaloniaProperty.Register<RepositionBehavior, KeySpline>(nameof(AnimationKeySpline), new KeySpline(0.25, 0.1, 0.25, 1));
        public static readonly StyledProperty<TimeSpan> AnimationKeyTimeProperty = AvaloniaProperty.Register<RepositionBehavior, TimeSpan>(nameof(AnimationKeyTime), TimeSpan.FromMilliseconds(300));
        public static readonly StyledProperty<bool> IsAttachedProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(nameof(IsAttached));
        public static readonly StyledProperty<double> DetachOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(DetachOffset), 0);
        public static readonly StyledProperty<double> XAttachProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(XAttach), 0);
        public static readonly StyledProperty<double> YAttachProperty = AvaloniaProperty.Register<RepositionBehavior, double>(nameof(YAttach), 0);
        public static readonly StyledProperty<bool> ChangeCursorProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(nameof(ChangeCursor), true);

        /// <summary>
        /// Registers the class handlers that connect property changes to the transform, the attach
        /// snapping, the drag-handle subscriptions and the animation duration.
        /// </summary>
        static RepositionBehavior()
        {
            XOffsetProperty.Changed.AddClassHandler<RepositionBehavior>(HandleXOffsetPropertyChanged);
            YOffsetProperty.Changed.AddClassHandler<RepositionBehavior>(HandleYOffsetPropertyChanged);
            XAttachProperty.Changed.AddClassHandler<RepositionBehavior>(HandleXAttachPropertyChanged);
            YAttachProperty.Changed.AddClassHandler<RepositionBehavior>(HandleYAttachPropertyChanged);
            IsAttachedProperty.Changed.AddClassHandler<RepositionBehavior>(HandleIsAttachedPropertyChanged);
            ElementForDraggingProperty.Changed.AddClassHandler<RepositionBehavior>(HandleElementForDraggingPropertyChanged);
            AnimationKeyTimeProperty.Changed.AddClassHandler<RepositionBehavior>(HandleAnimationKeyTimePropertyChanged);
        }

        /// <summary>
        /// Get or set the X offset of the element.
        /// </summary>
        public double XOffset { get => GetValue(XOffsetProperty); set => SetValue(XOffsetProperty, value); }

        /// <summary>
        /// Get or set the Y offset of the element.
        /// </summary>
        public double YOffset { get => GetValue(YOffsetProperty); set => SetValue(YOffsetProperty, value); }

        /// <summary>
        /// Get or set the target X offset of the element.
        /// </summary>
        public double TargetXOffset { get => GetValue(TargetXOffsetProperty); set => SetValue(TargetXOffsetProperty, value); }

        /// <summary>
        /// Get or set the target Y offset of the element.
        /// </summary>
        public double TargetYOffset { get => GetValue(TargetYOffsetProperty); set => SetValue(TargetYOffsetProperty, value); }

        /// <summary>
        /// Get or set the minimum X offset of the element.
        /// </summary>
        public double MinXOffset { get => GetValue(MinXOffsetProperty); set => SetValue(MinXOffsetProperty, value); }

        /// <summary>
        /// Get or set the minimum Y offset of the element.
        /// </summary>
        public double MinYOffset { get => GetValue(MinYOffsetProperty); set => SetValue(MinYOffsetProperty, value); }

        /// <summary>
        /// Get or set the maximum X offset of the element.
        /// </summary>
        public double MaxXOffset { get => GetValue(MaxXOffsetProperty); set => SetValue(MaxXOffsetProperty, value); }

        /// <summary>
        /// Get or set the maximum Y offset of the element.
        /// </summary>
        public double MaxYOffset { get => GetValue(MaxYOffsetProperty); set => SetValue(MaxYOffsetProperty, value); }

        /// <summary>
        /// Get or set whether the element can be dragged on the X axis.
        /// </summary>
        public bool AllowDragOnXAxis { get => GetValue(AllowDragOnXAxisProperty); set => SetValue(AllowDragOnXAxisProperty, value); }

        /// <summary>
        /// Get or set whether the element can be dragged on the Y axis.
        /// </summary>
        public bool AllowDragOnYAxis { get => GetValue(AllowDragOnYAxisProperty); set => SetValue(AllowDragOnYAxisProperty, value); }

        /// <summary>
        /// Get or set whether the element is being dragged.
        /// </summary>
        public bool IsDragging { get => GetValue(IsDraggingProperty); set => SetValue(IsDraggingProperty, value); }

        /// <summary>
        /// Get or set the element for dragging.
        /// </summary>
        public Control? ElementForDragging { get => GetValue(ElementForDraggingProperty); set => SetValue(ElementForDraggingProperty, value); }

        /// <summary>
        /// Easing curve given to both key frames when the behavior is constructed; later changes to
        /// this property are not forwarded.
        /// </summary>
        public KeySpline AnimationKeySpline { get => GetValue(AnimationKeySplineProperty); set => SetValue(AnimationKeySplineProperty, value); }

        /// <summary>
        /// Duration of each animated move; HandleAnimationKeyTimePropertyChanged copies changes
        /// into both animations.
        /// </summary>
        public TimeSpan AnimationKeyTime { get => GetValue(AnimationKeyTimeProperty); set => SetValue(AnimationKeyTimeProperty, value); }

        /// <summary>
        /// Get or set whether the element is attached to the attachment position.
        /// </summary>
        public bool IsAttached { get => GetValue(IsAttachedProperty); set => SetValue(IsAttachedProperty, value); }

        /// <summary>
        /// Get or set the detach offset for <see cref="IsAttached"/>.
        /// </summary>
        public double DetachOffset { get => GetValue(DetachOffsetProperty); set => SetValue(DetachOffsetProperty, value); }

        /// <summary>
        /// Get or set the attachment target on X axis, to <see cref="IsAttached"/>.
        /// </summary>
        public double XAttach { get => GetValue(XAttachProperty); set => SetValue(XAttachProperty, value); }

        /// <summary>
        /// Get or set the attachment target on Y axis, to <see cref="IsAttached"/>.
        /// </summary>
        public double YAttach { get => GetValue(YAttachProperty); set => SetValue(YAttachProperty, value); }
        /// <summary>
        /// Get or set whether the cursor should change when dragging. True by default.
        /// </summary>
        public bool ChangeCursor { get => GetValue(ChangeCursorProperty); set => SetValue(ChangeCursorProperty, value); }

        /// <summary>
        /// Raised by SetXOffset or SetYOffset after they write the transform; animation frames do
        /// not go through them.
        /// </summary>
        public event EventHandler? PositionChanged;

        /// <summary>
        /// Raised when a left-button press starts a drag and when a left-button release ends one.
        /// </summary>
        public event EventHandler? DragStateChanged;

        public RepositionBehavior()
        {
            _targetTransform = new TranslateTransform();
            _targetTransform.Changed += HandleTargetTransformChanged;

            // Cue 0 and cue 1 form the start and end of each move; their setters are left empty
            // here and filled per run by BeginAnimationXOffset or BeginAnimationYOffset.
            var keyFrame0 = new KeyFrame()
            {
                KeySpline = AnimationKeySpline,
                Cue = new Cue(0),
            };
            var keyFrame1 = new KeyFrame()
            {
                KeySpline = AnimationKeySpline,
                Cue = new Cue(1),
            };

            // FillMode.Forward keeps the final value on the transform after the animation ends.
            _xAnimation = new Animation()
            {
                Duration = AnimationKeyTime,
                FillMode = FillMode.Forward,
            };
            _xAnimation.Children.Add(keyFrame0);
            _xAnimation.Children.Add(keyFrame1);

            _yAnimation = new Animation()
            {
                Duration = AnimationKeyTime,
                FillMode = FillMode.Forward,
            };
            _yAnimation.Children.Add(keyFrame0);
            _yAnimation.Children.Add(keyFrame1);

            // One token source per axis, so a new X move can cancel a running X animation without
            // touching Y.
            _xAnimationCTS = new CancellationTokenSource();
            _yAnimationCTS = new CancellationTokenSource();
        }

        /// <summary>
        /// Get the transform object to use for element positioning.
        /// </summary>
        public TranslateTransform TargetTransform => _targetTransform;

        /// <summary>
        /// Offsets are tracked by pointer moves on the attached control itself, while presses and
        /// releases come from ElementForDragging.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject!.PointerMoved += AssociatedObject_MouseMove;
            // Replaces any existing RenderTransform, so all positioning goes through
            // _targetTransform.
            AssociatedObject.RenderTransform = _targetTransform;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Uses the current ElementForDragging value.
            DetachEventHandlersToElementForDragging();
            AssociatedObject!.PointerMoved -= AssociatedObject_MouseMove;
        }

        /// <summary>
        /// Move element to position.
        /// </summary>
        public void MoveTo(double x, double y, bool isAnimated)
        {
            // The animated path leaves the offsets to follow the transform frame by frame; the
            // direct path goes through coercion and the offset change handlers.
            if (isAnimated)
            {
                BeginAnimationXOffset(x);
                BeginAnimationYOffset(y);
            }
            else
            {
                XOffset = x;
                YOffset = y;
            }
        }

        /// <summary>
        /// Start dragging by <see cref="ElementForDragging"/>.
        /// </summary>
        public void StartDragging(double startX, double startY)
        {
            // Starts a drag from code with the given starting offsets. _clickPosition keeps
            // whatever value it already had, so later moves subtract that earlier grab point.
            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.GrabCursor);
                IsDragging = true;
                XOffset = startX;
                YOffset = startY;
                // Captures a newly created mouse Pointer rather than one taken from an input
                // event.
                ElementForDragging?.CapturePointer(new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, isPrimary: true));
            }
        }

        /// <summary>
        /// Pushes a coerced X offset into the transform and raises PositionChanged.
        /// </summary>
        private void SetXOffset(double x)
        {
            // The equality check ends the loop XOffset to transform to Changed to XOffset. The
            // animation check keeps frames of a running move from being overwritten.
            if (_targetTransform.X == x || _targetTransform.IsAnimating(TranslateTransform.XProperty))
                return;
            TargetXOffset = x;
            // Raises the transform's Changed event, which copies X and Y back into the offset
            // properties through HandleTargetTransformChanged.
            _targetTransform.X = x;
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetYOffset(double y)
        {
            if (_targetTransform.Y == y || _targetTransform.IsAnimating(TranslateTransform.YProperty))
                return;
            TargetYOffset = y;
            _targetTransform.Y = y;
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Animates X from the transform's current X to x. It returns at once when XOffset already
        /// equals x.
        /// </summary>
        private void BeginAnimationXOffset(double x)
        {
            // If an X animation is already running, its token is cancelled and replaced, so the
            // new run starts from wherever the old one had reached.
            if (XOffset == x)
                return;
            // Refresh animation
            if (_targetTransform.IsAnimating(TranslateTransform.XProperty))
            {
                _xAnimationCTS?.Cancel();
                _xAnimationCTS?.Dispose();
                _xAnimationCTS = new CancellationTokenSource();
            }
            _xAnimation.Children[0].Setters.Clear();
            // The start value is the live transform X rather than XOffset.
            _xAnimation.Children[0].Setters.Add(new Setter()
            {
                Property = TranslateTransform.XProperty,
                Value = _targetTransform.X,
            });
            _xAnimation.Children[1].Setters.Clear();
            _xAnimation.Children[1].Setters.Add(new Setter()
            {
                Property = TranslateTransform.XProperty,
                Value = x,
            });
            // Set before the run so TargetXOffset reports the destination for the whole animation.
            TargetXOffset = x;
            // Not awaited. Each frame changes the transform, and HandleTargetTransformChanged
            // copies it into XOffset without clamping, because CoerceXOffset skips the clamp while
            // X is animating.
            _xAnimation.RunAsync(_targetTransform, _xAnimationCTS.Token);
        }

        /// <summary>
        /// Same steps as BeginAnimationXOffset, on the Y property with its own animation and token
        /// source.
        /// </summary>
        private void BeginAnimationYOffset(double y)
        {
            if (YOffset == y)
                return;
            // Refresh animation
            if (_targetTransform.IsAnimating(TranslateTransform.YProperty))
            {
                _yAnimationCTS?.Cancel();
                _yAnimationCTS?.Dispose();
                _yAnimationCTS = new CancellationTokenSource();
            }
            _yAnimation.Children[0].Setters.Clear();
            _yAnimation.Children[0].Setters.Add(new Setter()
            {
                Property = TranslateTransform.YProperty,
                Value = _targetTransform.Y,
            });
            _yAnimation.Children[1].Setters.Clear();
            _yAnimation.Children[1].Setters.Add(new Setter()
            {
                Property = TranslateTransform.YProperty,
                Value = y,
            });
            TargetYOffset = y;
            _yAnimation.RunAsync(_targetTransform, _yAnimationCTS.Token);
        }

        /// <summary>
        /// Does nothing when ChangeCursor is false or there is no ElementForDragging.
        /// </summary>
        private void SetCursor(Cursor cursor)
        {
            if (!ChangeCursor || ElementForDragging == null)
                return;
            ElementForDragging.Cursor = cursor;
        }

        private void AttachEventHandlersToElementForDragging()
        {
            if (ElementForDragging != null)
            {
                ElementForDragging.PointerPressed += ElementForDragging_MouseLeftButtonDown;
                // Listens with handledEventsToo set to true, so the release still ends the drag
                // when another handler has already marked the event handled.
                ElementForDragging.AddHandler(InputElement.PointerReleasedEvent, ElementForDragging_MouseLeftButtonUp, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, true);
                ElementForDragging.PointerEntered += ElementForDragging_MouseEnter;
            }
        }

        /// <summary>
        /// RemoveHandler is given the same handler delegate that AddHandler registered, so the
        /// release subscription is removed as well.
        /// </summary>
        private void DetachEventHandlersToElementForDragging()
        {
            if (ElementForDragging != null)
            {
                ElementForDragging.PointerPressed -= ElementForDragging_MouseLeftButtonDown;
                ElementForDragging.RemoveHandler(InputElement.PointerReleasedEvent, ElementForDragging_MouseLeftButtonUp);
                ElementForDragging.PointerEntered -= ElementForDragging_MouseEnter;
            }
        }

        /// <summary>
        /// Starts a drag on a left press only, records where inside the attached control the
        /// pointer grabbed it, and captures a pointer.
        /// </summary>
        private void ElementForDragging_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(null).Properties.IsLeftButtonPressed)
                return;
            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.GrabCursor);
                IsDragging = true;
                // Grab point relative to the attached control. AssociatedObject_MouseMove
                // subtracts it so the control keeps the same spot under the pointer.
                _clickPosition = e.GetPosition(AssociatedObject);
                ElementForDragging?.CapturePointer(new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, isPrimary: true));
                DragStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ends the drag only for the left button, sets the drag cursor again and releases capture
        /// of the event's pointer.
        /// </summary>
        private void ElementForDragging_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            if (e.InitialPressMouseButton != MouseButton.Left)
                return;
            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.DragCursor);
                IsDragging = false;
                ElementForDragging?.ReleasePointerCapture(e.Pointer);
                DragStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// On pointer enter, shows the drag cursor if dragging is allowed on either axis.
        /// </summary>
        private void ElementForDragging_MouseEnter(object? sender, PointerEventArgs e)
        {
            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.DragCursor);
            }
        }

        /// <summary>
        /// Computes the new top-left offset from the pointer position in the parent minus the grab
        /// point. Example: grab at (10, 5) and pointer at (110, 45) in the parent gives x = 100, y
        /// = 40.
        /// </summary>
        private void AssociatedObject_MouseMove(object? sender, PointerEventArgs e)
        {
            if (IsDragging)
            {
                // Uses TemplatedParent when there is no logical Parent, for controls placed inside
                // a template.
                var parent = (AssociatedObject.Parent ?? AssociatedObject.TemplatedParent) as Control;
                var posInAttachParent = e.GetPosition(parent);
                // A disallowed axis keeps its current offset.
                var x = AllowDragOnXAxis ? posInAttachParent.X - _clickPosition.X : XOffset;
                var y = AllowDragOnYAxis ? posInAttachParent.Y - _clickPosition.Y : YOffset;
                // Square centred on (XAttach, YAttach) with sides of 2 × DetachOffset. With attach
                // point (50, 50) and DetachOffset 20 it spans 30..70 on each axis, so (60, 45)
                // snaps to (50, 50) while attached.
                var detachRect = new Rect(XAttach - DetachOffset, YAttach - DetachOffset, DetachOffset * 2d, DetachOffset * 2d);
                if (IsAttached && detachRect.Contains(new Point(x, y)))
                {
                    XOffset = XAttach;
                    YOffset = YAttach;
                }
                else
                {
                    // Leaving the square clears IsAttached, and from then on the control follows
                    // the pointer freely. Clearing it does not move the control, because
                    // HandleIsAttachedPropertyChanged only acts on true.
                    IsAttached = false;
                    XOffset = x;
                    YOffset = y;
                }
            }
        }

        /// <summary>
        /// Keeps XOffset and YOffset equal to the transform after every change, including animation
        /// frames.
        /// </summary>
        private void HandleTargetTransformChanged(object? sender, EventArgs e)
        {
            XOffset = _targetTransform.X;
            YOffset = _targetTransform.Y;
        }

        /// <summary>
        /// Both calls read the property's new value. Removing before adding keeps each handler
        /// subscribed once on that element.
        /// </summary>
        private static void HandleElementForDraggingPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior.DetachEventHandlersToElementForDragging();
            behavior.AttachEventHandlersToElementForDragging();
        }

        private static void HandleAnimationKeyTimePropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior._xAnimation.Duration = (TimeSpan)e.NewValue!;
            behavior._yAnimation.Duration = (TimeSpan)e.NewValue!;
        }

        /// <summary>
        /// Runs after coercion, so only the clamped value reaches the transform.
        /// </summary>
        private static void HandleXOffsetPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior.SetXOffset(behavior.XOffset);
        }

        private static void HandleYOffsetPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior.SetYOffset(behavior.YOffset);
        }

        /// <summary>
        /// A new attach X only moves the control while IsAttached is true.
        /// </summary>
        private static void HandleXAttachPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
                behavior.SetXOffset(behavior.XAttach);
        }

        private static void HandleYAttachPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
                behavior.SetYOffset(behavior.YAttach);
        }

        /// <summary>
        /// Becoming attached writes the attach point to the transform directly. The transform's
        /// Changed event then passes it back through XOffset and YOffset, where it is clamped.
        /// </summary>
        private static void HandleIsAttachedPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
            {
                behavior.SetXOffset(behavior.XAttach);
                behavior.SetYOffset(behavior.YAttach);
            }
        }

        /// <summary>
        /// Clamps to MinXOffset, then MaxXOffset. Example: with a range of 0..100, -5 becomes 0 and
        /// 150 becomes 100. If MinXOffset exceeds MaxXOffset, values below the minimum become the
        /// minimum.
        /// </summary>
        private static double CoerceXOffset(AvaloniaObject d, double value)
        {
            var behavior = (RepositionBehavior)d;
            var x = value;
            // Animated frames pass unclamped, so an animation shows every value between its start
            // and end.
            if (behavior._targetTransform.IsAnimating(TranslateTransform.XProperty))
                return x;
            if (x < behavior.MinXOffset)
                x = behavior.MinXOffset;
            else if (x > behavior.MaxXOffset)
                x = behavior.MaxXOffset;
            return x;
        }

        /// <summary>
        /// Same clamping as CoerceXOffset on the Y range, also skipped while Y is animating.
        /// </summary>
        private static double CoerceYOffset(AvaloniaObject d, double value)
        {
            var behavior = (RepositionBehavior)d;
            var y = value;
            if (behavior._targetTransform.IsAnimating(TranslateTransform.YProperty))
                return y;
            if (y < behavior.MinYOffset)
                y = behavior.MinYOffset;
            else if (y > behavior.MaxYOffset)
                y = behavior.MaxYOffset;
            return y;
        }

        /// <summary>
        /// Pointer position inside the attached control when the drag began; set only by a left
        /// press.
        /// </summary>
        private Point _clickPosition;
        /// <summary>
        /// Replaced whenever a running animation on its axis is restarted.
        /// </summary>
        private CancellationTokenSource _xAnimationCTS;
        private CancellationTokenSource _yAnimationCTS;

        /// <summary>
        /// The single transform shared with the attached control; it stays the source of truth for
        /// the displayed position.
        /// </summary>
        private readonly TranslateTransform _targetTransform;
        private readonly Animation _xAnimation;
        private readonly Animation _yAnimation;
    }
}
