/*
 * A start node with automatic width that reports its measured width to the view model while
 * keeping its model height; its activation does not call the base, so only this size handler is
 * attached.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls;

public sealed class StartNode : SingleNode
{
    private protected override void OnActivate(CompositeDisposable d)
    {
        SizeChanged += HandleSizeChanged;
    }

    private protected override void OnDeactivate()
    {
        SizeChanged -= HandleSizeChanged;
    }

    private protected override void SyncPropertiesWithViewModel(SingleNodeViewModel viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);

        // NaN drops the explicit width set by the base, so the width comes from the content.
        Width = double.NaN;
    }

    private void HandleSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        ViewModel?.SetSize((float)Bounds.Width, ViewModel.Height);
    }
}
