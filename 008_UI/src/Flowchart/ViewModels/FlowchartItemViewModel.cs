/*
 * Provides the base shared by flowchart items: visibility, selection and z-order state, a
 * ReactiveUI activator that subclasses use for WhenActivated, and a BoundsChanged event subclasses
 * raise. Adding to and removing from the flowchart go through the owning FlowchartViewModel.
 * Subclasses supply their own bounds and movement.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive;
using UI.Flowchart.Models;

namespace UI.Flowchart.ViewModels;

public abstract partial class FlowchartItemViewModel : ReactiveObject, IActivatableViewModel
{
    protected readonly FlowchartViewModel _flowchart;

    protected FlowchartItemViewModel(FlowchartViewModel flowchart)
    {
        _flowchart = flowchart;
        Activator = new ViewModelActivator();

        // Items start visible.
        IsVisible = true;

        SelectCommand = ReactiveCommand.Create<bool>(CommandToSelect);
    }

    public ViewModelActivator Activator { get; }
    [Reactive] public partial bool IsVisible { get; set; }
    [Reactive] public partial bool IsSelected { get; private set; }
    [Reactive] public partial int ZIndex { get; internal set; }
    public bool IsDisplayed { get; set; }
    public ReactiveCommand<bool, Unit> SelectCommand { get; set; }
    /// <summary>
    /// Overridable flag, true unless a subclass says otherwise.
    /// </summary>
    internal virtual bool Display => true;
    internal bool HighDisplayPriorityOnAddition { get; set; }
    internal FlowchartViewModel Flowchart => _flowchart;

    public event EventHandler<BoundsChangedEventArgs>? BoundsChanged;

    public void Select() => IsSelected = true;

    public void Deselect() => IsSelected = false;

    internal virtual void Hide() => IsVisible = false;

    internal virtual void Show() => IsVisible = true;

    internal virtual async Task AddToFlowchartAsync() => await _flowchart.AddItemToFlowchartAsync(this);

    internal virtual async Task RemoveFromFlowchartAsync() => await _flowchart.RemoveItemFromFlowchartAsync(this);

    /// <summary>
    /// private protected so only derived types in this assembly can raise the event.
    /// </summary>
    private protected void RaiseBoundsChanged(BoundsChangedEventArgs eventArgs) => BoundsChanged?.Invoke(this, eventArgs);

    private void CommandToSelect(bool isMultiSelect)
    {
        // In multi-select mode, a selected item toggles off. Example: clicking an already selected
        // item with multi-select deselects it and leaves the others alone.
        if (IsSelected && isMultiSelect)
        {
            IsSelected = false;
            return;
        }

        // In single-select mode, the flowchart first deselects every other item, so this item ends
        // up the only one selected.
        if (!isMultiSelect)
            _flowchart.DeselectAllExceptOneItem(this);

        IsSelected = true;
    }

    internal abstract RectangleBounds GetBounds(float xOffsetAddition = 0, float yOffsetAddition = 0);
    internal abstract void AddToPosition(float xChange, float yChange);
}
