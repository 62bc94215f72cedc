using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR.Master.FormModels;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using VALVINOR.Logic;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>
/// The form-field queue editor: rows are edited in place; Accept writes them to the step property as a new
/// <see cref="FormFieldModel"/> and closes the view, and is blocked while two rows share a key (Id).
/// </summary>
public class FormFieldQueueViewModel : ReactiveObject
{
    private FormFieldRow? _selectedParameter;

    /// <summary>
    /// The step and script document are those of the property's editor; the queue itself needs only the
    /// property and its value.
    /// </summary>
    public FormFieldQueueViewModel(StepPropertyValue stepPropertyValue, AbstractStep? step, object? scriptDocument, FormFieldModel model)
    {
        Parameters = new ObservableCollection<FormFieldRow>(model.Fields.Select(field => new FormFieldRow(field)));

        Parameters.ToObservableChangeSet()
            .AutoRefresh(row => row.Id)
            .ToCollection()
            .Select(rows => rows.GroupBy(row => row.Id).Where(group => group.Count() > 1).Select(group => group.Key))
            .Subscribe(keys =>
            {
                DuplicatedKeys.Clear();
                DuplicatedKeys.AddRange(keys);
            });

        AddParameterCommand = ReactiveCommand.Create(() =>
        {
            SelectedParameter = new FormFieldRow(new FormField());
            Parameters.Add(SelectedParameter);
        });
        RemoveSelectedParameterCommand = ReactiveCommand.Create(() => { Parameters.Remove(SelectedParameter!); },
            this.WhenAnyValue(x => x.SelectedParameter).Select(row => row != null));
        RemoveAllParametersCommand = ReactiveCommand.Create(Parameters.Clear);
        AcceptChangesCommand = ReactiveCommand.CreateFromObservable(() =>
            {
                stepPropertyValue.Value = new FormFieldModel { Fields = Parameters.Select(row => row.ToField()).ToList() };
                return CloseViewInteraction.Handle(Unit.Default);
            },
            DuplicatedKeys.ToObservableChangeSet().Select(_ => DuplicatedKeys.Count == 0).StartWith(true));
    }

    /// <summary>The value types a field may have.</summary>
    public static IReadOnlyList<string> ParameterTypes { get; } = ["String", "Int32", "Double", "Boolean", "DateTime"];

    public ObservableCollection<FormFieldRow> Parameters { get; }

    public FormFieldRow? SelectedParameter { get => _selectedParameter; set => this.RaiseAndSetIfChanged(ref _selectedParameter, value); }

    /// <summary>The keys that more than one row has.</summary>
    public ObservableCollection<string> DuplicatedKeys { get; } = new();

    public ReactiveCommand<Unit, Unit> AddParameterCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveSelectedParameterCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveAllParametersCommand { get; }
    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public Interaction<Unit, Unit> CloseViewInteraction { get; } = new();
}

/// <summary>
/// One editable row of the queue.
/// </summary>
public class FormFieldRow(FormField field) : ReactiveObject
{
    private string _id = field.Id;
    private string _displayName = field.DisplayName;
    private string _type = field.Type;
    private string _value = field.Value;
    private bool _editable = field.Editable;

    public string Id { get => _id; set => this.RaiseAndSetIfChanged(ref _id, value); }
    public string DisplayName { get => _displayName; set => this.RaiseAndSetIfChanged(ref _displayName, value); }
    public string Type { get => _type; set => this.RaiseAndSetIfChanged(ref _type, value); }
    public string Value { get => _value; set => this.RaiseAndSetIfChanged(ref _value, value); }
    public bool Editable { get => _editable; set => this.RaiseAndSetIfChanged(ref _editable, value); }

    public FormField ToField() => new() { Id = Id, DisplayName = DisplayName, Type = Type, Value = Value, Editable = Editable };
}
