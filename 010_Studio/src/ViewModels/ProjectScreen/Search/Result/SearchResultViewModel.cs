using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Search.Result;

public enum ResultKind
{
    Step,
    Parameter
}

public interface ISearchResult
{
    ResultKind ResultKind { get; }

    /// <summary>Shows the found step or parameter in its script.</summary>
    void NavigateTo();
}

/// <summary>A found step and the script that holds it.</summary>
public record StepSearchData(AbstractStep Step, Script ParentScript);

public class SearchResultStep : ISearchResult
{
    private readonly Action<Script, AbstractStep> _navigate;

    public SearchResultStep(StepSearchData stepSearchData, Action<Script, AbstractStep> navigate)
    {
        StepSearchData = stepSearchData;
        _navigate = navigate;
    }

    public StepSearchData StepSearchData { get; }

    public ResultKind ResultKind => ResultKind.Step;

    public void NavigateTo() => _navigate(StepSearchData.ParentScript, StepSearchData.Step);
}

public class SearchResultParameter : ISearchResult
{
    private readonly Action<Script, Parameter> _navigate;

    public SearchResultParameter(Parameter parameter, Script script, Action<Script, Parameter> navigate)
    {
        Parameter = parameter;
        Script = script;
        _navigate = navigate;
    }

    public Parameter Parameter { get; }

    public Script Script { get; }

    public ResultKind ResultKind => ResultKind.Parameter;

    public void NavigateTo() => _navigate(Script, Parameter);
}

/// <summary>
/// The results of a text search in the scripts: steps whose title or a property's value or expression
/// holds the text, and parameters whose name or default value holds it (case ignored).
/// </summary>
public class SearchResultViewModel : ReactiveObject
{
    private readonly Func<IEnumerable<Script>> _scripts;
    private readonly Action<Script, AbstractStep> _navigateToStep;
    private readonly Action<Script, Parameter> _navigateToParameter;
    private IEnumerable<IGrouping<ResultKind, ISearchResult>>? _grouping;

    public SearchResultViewModel(string searchText, Func<IEnumerable<Script>> scripts,
        Action<Script, AbstractStep> navigateToStep, Action<Script, Parameter> navigateToParameter)
    {
        SearchText = searchText;
        _scripts = scripts;
        _navigateToStep = navigateToStep;
        _navigateToParameter = navigateToParameter;
        UpdateSearch = ReactiveCommand.Create(Search);
        Search();
    }

    public string SearchText { get; }

    public IEnumerable<IGrouping<ResultKind, ISearchResult>>? Grouping { get => _grouping; private set => this.RaiseAndSetIfChanged(ref _grouping, value); }

    /// <summary>Searches again (the scripts may have changed).</summary>
    public ReactiveCommand<Unit, Unit> UpdateSearch { get; }

    private void Search()
    {
        var results = new List<ISearchResult>();
        foreach (var script in _scripts())
        {
            results.AddRange(BreakpointsPanelViewModel.Descendants(script.RootStep)
                .Where(StepMatches)
                .Select(step => new SearchResultStep(new StepSearchData(step, script), _navigateToStep)));
            results.AddRange(script.Params
                .Where(p => Holds(p.Name) || Holds(p.DefaultValueExpression))
                .Select(p => new SearchResultParameter(p, script, _navigateToParameter)));
        }

        Grouping = results.GroupBy(r => r.ResultKind).ToList();
    }

    private bool StepMatches(AbstractStep step)
    {
        return Holds(step.Title)
               || step.PropertyValues.Any(v => Holds(v.Expression) || Holds(v.Value as string));
    }

    private bool Holds(string? text)
    {
        return !string.IsNullOrEmpty(SearchText) && text?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;
    }
}
