using System.Reactive;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Collections;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The dictionary editor: its rows (key, value expression) are edited on a copy, and accepting writes them into the
/// step's value.
/// </summary>
public class DictionaryCreatorViewModel : ReactiveObject
{
    private readonly DictionarySettings _settings;

    public DictionaryCreatorViewModel(DictionarySettings settings)
    {
        _settings = settings;
        Items = new ExpressionArguments(settings.Select(item => (ArgumentItem)item.Clone()));
        AddColumnCommand = ReactiveCommand.Create(() => Items.Add(new ArgumentItem()));
        ClearAllCommand = ReactiveCommand.Create(Items.Clear);
        AcceptChangesCommand = ReactiveCommand.Create(Accept);
    }

    public ExpressionArguments Items { get; }

    public AbstractStep? Step { get; init; }

    public StepPropertyValue? StepPropertyValue { get; init; }

    public ScriptDocumentViewModel? ScriptDocument { get; init; }

    public Context? ScriptContext { get; init; }

    public ReactiveCommand<Unit, Unit> AddColumnCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearAllCommand { get; }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    private void Accept()
    {
        // A new value, so that the step (and the document) sees the change; without a step value the given one is
        // filled.
        var settings = StepPropertyValue is null ? _settings : new DictionarySettings();
        settings.Clear();
        foreach (var item in Items)
        {
            settings.Add(item);
        }

        if (StepPropertyValue is not null)
        {
            StepPropertyValue.Value = settings;
        }
    }
}
