/*
 * Shows search results in two data grids, one for steps and one for parameters, each inside an
 * expander whose header shows its count. The view model's groupings are flattened into one change
 * set, filtered by result kind and bound into a read-only collection per grid. Each filtered count
 * drives its expander's header text, visibility and collapsed state while the view is active.
 * Double-tap and context-menu actions navigate to the selected result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using DynamicData;
using DynamicData.Aggregation;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Search.Result;
using Studio.Localization;
using Avalonia.Interactivity;

namespace Studio.Views.ProjectScreen.Panels;
public partial class SearchResultPanelView : ReactiveUserControl<SearchResultViewModel>
{
    public SearchResultPanelView()
    {
        InitializeComponent();

        // Each new Grouping value becomes a fresh change set, and Switch drops the previous one,
        // so stale results are removed; a null Grouping yields an empty set that clears both
        // grids. TransformMany then flattens every grouping into its individual results.
        var resultsObservable = this.WhenAnyValue(v => v.ViewModel.Grouping)
                                    .Select(
                                        groupings =>
                                                (groupings ?? Enumerable.Empty<IGrouping<ResultKind, ISearchResult>>())
                                                .AsObservableChangeSet()
                                    )
                                    .Switch()
                                    .TransformMany(grouping => grouping);

        // Replay().RefCount() shares one upstream subscription among the header, visibility and
        // expansion bindings and replays earlier counts to later subscribers, so each filter runs
        // once.
        var stepResultsCountObservable = 
            resultsObservable
            .Filter(result => result.ResultKind == ResultKind.Step)
            .Bind(out var stepResults)
            .Count()
            .Replay()
            .RefCount();

        var parameterResultsCountObservable =
            resultsObservable
            .Filter(result => result.ResultKind == ResultKind.Parameter)
            .Bind(out var parameterResults)
            .Count()
            .Replay()
            .RefCount();

        // Bind fills these collections only while a count stream has a subscriber, which first
        // happens in the activation block below.
        stepsDataGrid.ItemsSource = stepResults;
        parametersDataGrid.ItemsSource = parameterResults;
        this.WhenActivated(d =>
        {
            // The count is substituted into the localized header format, so 3 step results show as
            // that text with 3 filled in.
            stepResultsCountObservable.Select(count => string.Format(UIElements.SearchResultPanelView_StepsExpander_Header, count)).BindTo(stepsExpander, x => x.Header).DisposeWith(d);
            parameterResultsCountObservable.Select(count => string.Format(UIElements.SearchResultPanelView_ParametersExpander_Header, count)).BindTo(parametersExpander, x => x.Header).DisposeWith(d);

            stepResultsCountObservable.Select(count => count > 0).BindTo(stepsExpander, x => x.IsVisible).DisposeWith(d);
            parameterResultsCountObservable.Select(count => count > 0).BindTo(parametersExpander, x => x.IsVisible).DisposeWith(d);
            // Every count change collapses the expander, so each new result set starts collapsed.
            stepResultsCountObservable.Select(count => false).BindTo(stepsExpander, x => x.IsExpanded).DisposeWith(d);
            parameterResultsCountObservable.Select(count => false).BindTo(parametersExpander, x => x.IsExpanded).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.SearchText, v => v.searchTextBlock.Text,
                            text => string.Format(UIElements.SearchResultPanelView_SearchTextBlock_Text, text)).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.UpdateSearch, v => v.updateButton).DisposeWith(d);

        });
    }

    /// <summary>
    /// Only step rows navigate on double-tap; a selected parameter does nothing here.
    /// </summary>
    private void DataGrid_DoubleTapped(object sender, Avalonia.Input.TappedEventArgs e)
    {
        if (sender is DataGrid dataGrid)
        {
            if (dataGrid.SelectedItem is SearchResultStep step)
            {
                step.NavigateTo();
            }
        }
    }

    private void StepsDataGrid_ContextMenu_GoTo(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (sender is MenuItem)
        {
            // The target comes from the grid's current selection, not from the menu item.
            if (stepsDataGrid.SelectedItem is SearchResultStep step)
            {
                step.NavigateTo();
            }
        }
        
    }

    private void ParametersDataGrid_ContextMenu_GoTo(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem)
        {
            if (parametersDataGrid.SelectedItem is SearchResultParameter parameter)
            {
                parameter.NavigateTo();
            }
        }
    }
}
