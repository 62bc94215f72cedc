using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using VALVINOR;
using VALVINOR.Engine;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>Watch expressions, computed against the context of the paused run.</summary>
public class WatchPanelViewModel : ReactiveObject
{
    private WatchPanelItemViewModel? _selectedItem;
    private Context? _context;
    private IEnumerable<string> _namespaces = Coder.DefaultNamespaces;

    public WatchPanelViewModel()
    {
        // An item added by the view is computed at once against the current context.
        Items.CollectionChanged += (_, e) =>
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (WatchPanelItemViewModel item in e.NewItems!)
                {
                    item.Evaluate(_context, _namespaces);
                }
            }
        };
        DeleteItemCommand = ReactiveCommand.Create(
            () => { Items.Remove(SelectedItem!); },
            this.WhenAnyValue(x => x.SelectedItem).Select(item => item is not null));
    }

    public ObservableCollection<WatchPanelItemViewModel> Items { get; } = new();

    public WatchPanelItemViewModel? SelectedItem { get => _selectedItem; set => this.RaiseAndSetIfChanged(ref _selectedItem, value); }

    public ReactiveCommand<Unit, Unit> DeleteItemCommand { get; }

    /// <summary>Computes every expression against <paramref name="context"/> (null: no run is paused, nothing to compute).</summary>
    public void Update(Context? context, IEnumerable<string>? namespaces = null)
    {
        _context = context;
        _namespaces = namespaces ?? Coder.DefaultNamespaces;
        foreach (var item in Items)
        {
            item.Evaluate(_context, _namespaces);
        }
    }
}

public class WatchPanelItemViewModel : ReactiveObject
{
    private string? _expression;
    private object? _computedValue;
    private string? _computedType;
    private bool _hasValue;
    private bool _hasAttention;
    private Context? _context;
    private IEnumerable<string> _namespaces = Coder.DefaultNamespaces;

    public string? Expression
    {
        get => _expression;
        set
        {
            this.RaiseAndSetIfChanged(ref _expression, value);
            Evaluate(_context, _namespaces);
        }
    }

    public object? ComputedValue { get => _computedValue; private set => this.RaiseAndSetIfChanged(ref _computedValue, value); }

    public string? ComputedType { get => _computedType; private set => this.RaiseAndSetIfChanged(ref _computedType, value); }

    /// <summary>True when the expression gave a value that can be explored.</summary>
    public bool HasValue { get => _hasValue; private set => this.RaiseAndSetIfChanged(ref _hasValue, value); }

    /// <summary>True when the expression could not be computed; <see cref="ComputedValue"/> holds the error.</summary>
    public bool HasAttention { get => _hasAttention; private set => this.RaiseAndSetIfChanged(ref _hasAttention, value); }

    internal void Evaluate(Context? context, IEnumerable<string> namespaces)
    {
        _context = context;
        _namespaces = namespaces;
        object? value = null;
        var failed = false;
        if (context is not null && !string.IsNullOrWhiteSpace(Expression))
        {
            try
            {
                value = Coder.ExecuteExpression(Expression, namespaces, context, typeof(object));
            }
            catch (Exception ex)
            {
                value = ex;
                failed = true;
            }
        }

        ComputedValue = value;
        ComputedType = failed ? null : value?.GetType().Representation();
        HasAttention = failed;
        HasValue = !failed && value is not null;
    }
}
