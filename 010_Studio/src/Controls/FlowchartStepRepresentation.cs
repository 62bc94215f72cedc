/*
 * Displays a flowchart step's summary text and a tooltip, refreshing both whenever the bound
 * step's Representation changes. Two builders fill the template's main and tooltip text blocks.
 * After each fill, the control copies the builders' emptiness flags into its own properties. Those
 * flags decide whether hovering the parent panel opens the tooltip. Hyperlink clicks from either
 * builder are re-raised through HyperlinkClick.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using VALVINOR.Logic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using DynamicData.Binding;
using ReactiveUI;

namespace Studio.Controls;

[TemplatePart(TextBlockPartName, typeof(TextBlock))]
[TemplatePart(ToolTipTextBlockPartName, typeof(TextBlock))]
public sealed class FlowchartStepRepresentation : TemplatedControl
{
    private const string TextBlockPartName = "PART_TextBlock";
    private const string ToolTipTextBlockPartName = "PART_ToolTipTextBlock";

    private TextBlock? _textBlock;
    private TextBlock? _toolTipTextBlock;
    /// <summary>
    /// Holds the step subscription for the current template only; it is replaced each time the
    /// template is applied.
    /// </summary>
    private CompositeDisposable _bindingsDisposables;
    private Panel? _parentPanel;
    private readonly PropertyValuePairRepresentationBuilder _propertyValuePairRepresentationBuilder;
    private readonly ToolTipRepresentationBuilder _toolTipRepresentationBuilder;

    public static readonly StyledProperty<AbstractStep?> StepProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, AbstractStep?>(nameof(Step),
            defaultBindingMode: BindingMode.OneWay);

    public static readonly StyledProperty<string?> RepresentationProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, string?>(nameof(Representation),
            defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Both emptiness flags default to true, so they read empty until the first fill runs.
    /// </summary>
    public static readonly StyledProperty<bool> IsRepresentationEmptyProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, bool>(nameof(IsRepresentationEmpty), true,
            defaultBindingMode: BindingMode.OneWay);

    public static readonly StyledProperty<bool> IsToolTipEmptyProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, bool>(nameof(IsToolTipEmpty), true,
            defaultBindingMode: BindingMode.OneWay);

    public FlowchartStepRepresentation()
    {
        _bindingsDisposables = new CompositeDisposable();
        // Both builders get this control and HandleHyperlinkClick, so link clicks in either text
        // block surface through the single public HyperlinkClick event.
        _propertyValuePairRepresentationBuilder =
            new PropertyValuePairRepresentationBuilder(this, HandleHyperlinkClick);
        _toolTipRepresentationBuilder = new ToolTipRepresentationBuilder(this, HandleHyperlinkClick);
    }

    public AbstractStep? Step
    {
        get => GetValue(StepProperty);
        set => SetValue(StepProperty, value);
    }

    public string? Representation
    {
        get => GetValue(RepresentationProperty);
        set => SetValue(RepresentationProperty, value);
    }

    public bool IsRepresentationEmpty
    {
        get => GetValue(IsRepresentationEmptyProperty);
        private set => SetValue(IsRepresentationEmptyProperty, value);
    }

    public bool IsToolTipEmpty
    {
        get => GetValue(IsToolTipEmptyProperty);
        private set => SetValue(IsToolTipEmptyProperty, value);
    }

    internal TextBlock? MainTextBlock => _textBlock;

    internal TextBlock? ToolTipTextBlock => _toolTipTextBlock;

    public event EventHandler<PointerReleasedEventArgs>? HyperlinkClick;

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        _textBlock = e.NameScope.Find<TextBlock>(TextBlockPartName);
        _toolTipTextBlock = e.NameScope.Find<TextBlock>(ToolTipTextBlockPartName);

        // Drops the subscription from any earlier template before building a new one, so
        // re-applying the template never leaves two pipelines filling the text blocks.
        _bindingsDisposables?.Dispose();
        _bindingsDisposables = new CompositeDisposable();

        // Switch follows only the most recently assigned step: assigning a new step ends the
        // subscription to the old step's Representation. Null steps are filtered out before
        // Switch, so setting Step to null keeps the previous step's subscription running.
        this.WhenAnyValue(x => x.Step)
            .Where(step => step is not null)
            .Select(step => step!.WhenPropertyChanged(x => x.Representation))
            .Switch()
            .WithLatestFrom(Observable.Return(this))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                x.Item2._propertyValuePairRepresentationBuilder.FillMainTextBlock();
                // The flags are read right after each fill, so they always match what the text
                // blocks now show.
                x.Item2.IsRepresentationEmpty = x.Item2._propertyValuePairRepresentationBuilder.IsRepresentationEmpty;

                x.Item2._toolTipRepresentationBuilder.FillTooltipTextBlock();
                x.Item2.IsToolTipEmpty = x.Item2._toolTipRepresentationBuilder.IsToolTipEmpty;
            })
            .DisposeWith(_bindingsDisposables);

        // Hover is watched on the parent panel rather than on this control, so the tooltip reacts
        // to the whole panel area. Nothing is attached unless the parent is a Panel.
        AttachParentPanelHandlers();
    }

    protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
    {
        base.OnAttachedToLogicalTree(e);
        AttachParentPanelHandlers();
    }

    private void AttachParentPanelHandlers()
    {
        DetachParentPanelHandlers();
        if (Parent is Panel parentPanel)
        {
            _parentPanel = parentPanel;
            parentPanel.PointerEntered += HandleParentPanelMouseEnter;
            parentPanel.PointerExited += HandleParentPanelMouseLeave;
        }
    }

    protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromLogicalTree(e);
        DetachParentPanelHandlers();
    }

    private void DetachParentPanelHandlers()
    {
        if (_parentPanel is null)
        {
            return;
        }

        _parentPanel.PointerEntered -= HandleParentPanelMouseEnter;
        _parentPanel.PointerExited -= HandleParentPanelMouseLeave;
        _parentPanel = null;
    }

    private void SetTooltipOpenState(bool isOpen)
    {
        // Does nothing until the template has supplied the main text block, because the tooltip is
        // attached to that block.
        if (_textBlock is null)
        {
            return;
        }

        ToolTip.SetIsOpen(_textBlock, isOpen);
    }

    private void HandleHyperlinkClick(object? sender, PointerReleasedEventArgs e)
    {
        HyperlinkClick?.Invoke(sender, e);
    }

    private void HandleParentPanelMouseEnter(object? sender, PointerEventArgs e)
    {
        // Opens the tooltip only when the main text is empty and the tooltip has content. For
        // example, IsRepresentationEmpty true with IsToolTipEmpty false opens it, while any
        // non-empty main text returns early.
        if (IsRepresentationEmpty == false || IsToolTipEmpty)
        {
            return;
        }

        SetTooltipOpenState(true);
    }

    private void HandleParentPanelMouseLeave(object? sender, PointerEventArgs e)
    {
        // Uses the same condition as on enter, so a tooltip opened on enter is closed on leave.
        if (IsRepresentationEmpty == false || IsToolTipEmpty)
        {
            return;
        }

        SetTooltipOpenState(false);
    }
}
