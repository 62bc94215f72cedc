using System;
using Avalonia.Input;

namespace Studio.Controls;

/// <summary>
/// Fills a step representation's main text block with its step's <c>Representation</c> (the
/// activity's property-value summary).
/// </summary>
internal sealed class PropertyValuePairRepresentationBuilder
{
    private readonly FlowchartStepRepresentation _owner;
    private readonly EventHandler<PointerReleasedEventArgs> _hyperlinkClick;

    public PropertyValuePairRepresentationBuilder(FlowchartStepRepresentation owner, EventHandler<PointerReleasedEventArgs> hyperlinkClick)
    {
        _owner = owner;
        _hyperlinkClick = hyperlinkClick;
    }

    public bool IsRepresentationEmpty { get; private set; } = true;

    public void FillMainTextBlock()
    {
        var text = _owner.Step?.Representation;
        IsRepresentationEmpty = string.IsNullOrWhiteSpace(text);
        if (_owner.MainTextBlock is { } textBlock)
            textBlock.Text = text;
    }
}

/// <summary>
/// Fills a step representation's tooltip text block with the step's title and tip.
/// </summary>
internal sealed class ToolTipRepresentationBuilder
{
    private readonly FlowchartStepRepresentation _owner;
    private readonly EventHandler<PointerReleasedEventArgs> _hyperlinkClick;

    public ToolTipRepresentationBuilder(FlowchartStepRepresentation owner, EventHandler<PointerReleasedEventArgs> hyperlinkClick)
    {
        _owner = owner;
        _hyperlinkClick = hyperlinkClick;
    }

    public bool IsToolTipEmpty { get; private set; } = true;

    public void FillTooltipTextBlock()
    {
        var text = _owner.Step?.Title;
        IsToolTipEmpty = string.IsNullOrWhiteSpace(text);
        if (_owner.ToolTipTextBlock is { } textBlock)
            textBlock.Text = text;
    }
}
