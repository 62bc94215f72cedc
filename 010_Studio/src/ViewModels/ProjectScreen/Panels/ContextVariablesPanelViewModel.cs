using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using VALVINOR;
using VALVINOR.Engine;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The variables and parameters of a paused run. The view writes an edited value into the context with
/// <c>name = text</c> through the engine's Coder, with <see cref="Namespaces"/>.
/// </summary>
public class ContextVariablesPanelViewModel : ReactiveObject
{
    private Context? _context;

    public ObservableCollection<ContextVariableViewModel> Variables { get; } = new();

    public Context? Context { get => _context; private set => this.RaiseAndSetIfChanged(ref _context, value); }

    public IEnumerable<string> Namespaces { get; private set; } = Coder.DefaultNamespaces;

    /// <summary>The view opens the object browser on a variable's value.</summary>
    public Interaction<ContextVariableViewModel, Unit> ShowObjectExporer { get; } = new();

    /// <summary>Shows the variables of <paramref name="context"/>; null clears the panel (the run goes on or ended).</summary>
    public void Update(Context? context, IEnumerable<string>? namespaces = null)
    {
        Context = context;
        Namespaces = namespaces ?? Coder.DefaultNamespaces;
        Variables.Clear();
        foreach (var variable in context?.ToList() ?? new List<ContextVariable>())
        {
            Variables.Add(new ContextVariableViewModel(variable, this));
        }
    }
}

public class ContextVariableViewModel : ReactiveObject
{
    private readonly ContextVariable _variable;

    public ContextVariableViewModel(ContextVariable variable, ContextVariablesPanelViewModel panel)
    {
        _variable = variable;
        ExploreValue = ReactiveCommand.CreateFromObservable(() => panel.ShowObjectExporer.Handle(this));
    }

    public string Name => _variable.Name;

    public Type Type => _variable.Type;

    public string TypeRepresentation => Type.Representation();

    /// <summary>The value in the context now (after an edit too).</summary>
    public object? Value => _variable.Value;

    public ReactiveCommand<Unit, Unit> ExploreValue { get; }

    internal void Refresh() => this.RaisePropertyChanged(nameof(Value));
}
