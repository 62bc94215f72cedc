/*
 * The read-only "NormalCellView" counterpart to the edit cell displays the watch expression as
 * plain text.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Studio.Views.ProjectScreen.Panels.WatchPanel;

[ReactiveUI.ViewContract("NormalCellView")]
public partial class WatchPanelItemExpressionView : ReactiveUserControl<WatchPanelItemViewModel>
{
    public WatchPanelItemExpressionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // The binding is one-way, so this cell never changes Expression.
            this.OneWayBind(ViewModel, vm => vm.Expression, v => v.expressionTextBlock.Text)
                .DisposeWith(d);
        });
    }
}
