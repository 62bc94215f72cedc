/*
 * Base for connector controls that keeps each control centered on its view model's
 * CenterPosOnCanvas. The position is recomputed after bounds updates, after a full property sync
 * and whenever the control's own size changes.
 */
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using UI.Flowchart.ViewModels.Connectors;

namespace Studio.Controls
{
    public abstract class Connector<T> : FlowchartItem<T> where T : ConnectorViewModel
    {
        private protected override void OnActivate(CompositeDisposable d)
        {
            base.OnActivate(d);

            SizeChanged += HandleSizeChanged;
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();

            SizeChanged -= HandleSizeChanged;
        }

        private protected override void UpdateBounds(T viewModel, UI.Flowchart.Models.BoundsChangedEventArgs e)
        {
            base.UpdateBounds(viewModel, e);

            UpdateControlPositionFromViewModel(viewModel);
        }

        private protected override void SyncPropertiesWithViewModel(T viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);

            UpdateControlPositionFromViewModel(viewModel);
        }

        /// <summary>
        /// The size must be watched because the top-left offset depends on the current Bounds width
        /// and height.
        /// </summary>
        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel is null)
                return;

            UpdateControlPositionFromViewModel(ViewModel);
        }

        private void UpdateControlPositionFromViewModel(T viewModel)
        {
            // For example, a center of (100, 50) and bounds of 20 by 10 give left 90 and top 45.
            var newLeft = viewModel.CenterPosOnCanvas.X - Bounds.Width / 2d;
            var newTop = viewModel.CenterPosOnCanvas.Y - Bounds.Height / 2d;

            // If a derived class returns no behavior, the control is not moved.
            RepositionBehavior?.MoveTo(newLeft, newTop, false);
        }
    }
}
