using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Highlighting;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using VALVINOR.Engine;
using VALVINOR.Logic;

namespace Studio.Controls.Editors;

/// <summary>
/// The C# editor of step values (AvaloniaEdit): C# colouring, and after a dot or Ctrl+Space the
/// completion list that the engine's <see cref="Coder"/> computes, with the variables of
/// <see cref="ScriptContext"/> declared ahead of the text.
/// </summary>
public class CodeEditor : TextEditor
{
    public static readonly StyledProperty<Context?> ScriptContextProperty =
        AvaloniaProperty.Register<CodeEditor, Context?>(nameof(ScriptContext));

    public static readonly StyledProperty<ScriptDocumentViewModel?> ScriptDocumentProperty =
        AvaloniaProperty.Register<CodeEditor, ScriptDocumentViewModel?>(nameof(ScriptDocument));

    public static readonly StyledProperty<StepPropertyValue?> StepPropertyValueProperty =
        AvaloniaProperty.Register<CodeEditor, StepPropertyValue?>(nameof(StepPropertyValue));

    public static readonly StyledProperty<AppTheme> AppThemeProperty =
        AvaloniaProperty.Register<CodeEditor, AppTheme>(nameof(AppTheme));

    private CompletionWindow? _completionWindow;

    /// <summary>The text as a bindable value (the context panel's cell editor binds a variable's value to it).</summary>
    public static readonly StyledProperty<string?> BindingTextProperty =
        AvaloniaProperty.Register<CodeEditor, string?>(nameof(BindingText), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public string? BindingText { get => GetValue(BindingTextProperty); set => SetValue(BindingTextProperty, value); }

    public CodeEditor()
    {
        Document = new TextDocument();
        this.GetObservable(BindingTextProperty).Subscribe(text =>
        {
            if (Text != text)
            {
                Text = text ?? string.Empty;
            }
        });
        TextChanged += (_, _) => BindingText = Text;
        SyntaxHighlighting ??= HighlightingManager.Instance.GetDefinition("C#");
        TextArea.TextEntered += (_, e) =>
        {
            if (e.Text == ".")
            {
                ShowCompletion();
            }
        };
        TextArea.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Space && e.KeyModifiers == KeyModifiers.Control)
            {
                e.Handled = true;
                ShowCompletion();
            }
        };
    }

    protected override Type StyleKeyOverride => typeof(TextEditor);

    public Context? ScriptContext
    {
        get => GetValue(ScriptContextProperty);
        set => SetValue(ScriptContextProperty, value);
    }

    public ScriptDocumentViewModel? ScriptDocument
    {
        get => GetValue(ScriptDocumentProperty);
        set => SetValue(ScriptDocumentProperty, value);
    }

    public StepPropertyValue? StepPropertyValue
    {
        get => GetValue(StepPropertyValueProperty);
        set => SetValue(StepPropertyValueProperty, value);
    }

    public AppTheme AppTheme
    {
        get => GetValue(AppThemeProperty);
        set => SetValue(AppThemeProperty, value);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == AppThemeProperty)
        {
            Foreground = AppTheme == AppTheme.Dark ? Brushes.WhiteSmoke : Brushes.Black;
        }
    }

    /// <summary>The completion items at the caret, as the engine gives them.</summary>
    internal IReadOnlyList<CompletionItemImpl> GetCompletionItems() =>
        Coder.GetComplitionList(Document.Text, CaretOffset, ScriptContext!, Coder.DefaultNamespaces);

    private void ShowCompletion()
    {
        var items = GetCompletionItems();
        if (items.Count == 0)
        {
            return;
        }

        _completionWindow = new CompletionWindow(TextArea);
        foreach (var item in items)
        {
            _completionWindow.CompletionList.CompletionData.Add(new CompletionData(item));
        }

        _completionWindow.Closed += (_, _) => _completionWindow = null;
        _completionWindow.Show();
    }

    private sealed class CompletionData : ICompletionData
    {
        private readonly CompletionItemImpl _item;

        public CompletionData(CompletionItemImpl item) => _item = item;

        public IImage? Image => null;

        public string Text => _item.Text;

        public object Content => _item.Text;

        public object? Description => string.Join(" ", _item.Tags);

        public double Priority => 0;

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs) =>
            textArea.Document.Replace(completionSegment, Text);
    }
}
