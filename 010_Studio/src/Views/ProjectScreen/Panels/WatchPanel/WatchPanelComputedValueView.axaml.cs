/*
 * Shows a watch entry's result: an attention icon that follows HasAttention, and a text line that
 * is recomputed from the view model's expression and computed value. Both bindings are created on
 * activation and disposed on deactivation.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Studio.Data.Converters;
using Studio.Localization;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using System;
using System.Globalization;
using System.Reactive.Disposables;

namespace Studio.Views.ProjectScreen.Panels.WatchPanel;

public partial class WatchPanelComputedValueView : ReactiveUserControl<WatchPanelItemViewModel>
{
    public WatchPanelComputedValueView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.HasAttention, v => v.attentionIcon.IsVisible)
                .DisposeWith(d);

            // This runs whenever the view model, ComputedValue or Expression changes, so replacing
            // the view model or editing the expression refreshes the text.
            this.WhenAnyValue(x => x.ViewModel, x => x.ViewModel!.ComputedValue, x => x.ViewModel!.Expression,
                    (viewModel, computedValue, expression) =>
                    {
                        // With no view model attached yet, the text block is blanked.
                        if (viewModel is null)
                        {
                            return string.Empty;
                        }

                        // An empty or whitespace-only expression shows the localized prompt
                        // instead of any stale computed value.
                        if (string.IsNullOrWhiteSpace(expression))
                        {
                            return UIElements.ContextWatchControl_EnterExpression;
                        }

                        // The converter formats the value with the current culture, and a null
                        // conversion result becomes an empty string.
                        var converter = new ObjectToRepresentationConverter();
                        return converter.Convert(computedValue, typeof(string), null, CultureInfo.CurrentCulture)
                            ?.ToString() ?? string.Empty;
                    })
                .BindTo(this, v => v.resultTextBlock.Text)
                .DisposeWith(d);
        });
    }
}
