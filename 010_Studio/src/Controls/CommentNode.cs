/*
 * Shows a comment step as a node whose text box edits the view model's Comment, synced in both
 * directions while the node is active. The box takes pointer input only while editing: a double
 * click enables hit testing and focuses it, and losing focus disables it again.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls;

[TemplatePart(CommentTextBoxPartName, typeof(TextBox))]
public sealed class CommentNode : SingleNode
{
    private const string CommentTextBoxPartName = "PART_CommentTextBox";

    private TextBox? _commentTextBox;

    public CommentNode()
    {
        Loaded += HandleLoaded;
        Unloaded += HandleUnloaded;
    }

    private void HandleLoaded(object? sender, RoutedEventArgs e)
    {
        // Re-attaches the LostFocus handler that a previous unload detached, without adding it twice.
        if (_commentTextBox is not null)
        {
            _commentTextBox.LostFocus -= HandleCommentTextBoxLostFocus;
            _commentTextBox.LostFocus += HandleCommentTextBoxLostFocus;
        }
    }

    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);

        _commentTextBox = e.NameScope.Find<TextBox>(CommentTextBoxPartName);

        if (_commentTextBox is not null)
        {
            _commentTextBox.LostFocus += HandleCommentTextBoxLostFocus;
        }
    }

    private protected override void OnActivate(CompositeDisposable d)
    {
        base.OnActivate(d);

        // Without the text box part or a CommentNodeViewModel, no bindings are made and the box
        // stays unsynced.
        if (_commentTextBox is null || ViewModel is not CommentNodeViewModel viewModel)
        {
            return;
        }

        // Two one-way bindings form the two-way sync. Both are tied to the activation disposable
        // d, so they end when the node deactivates.
        viewModel
            .WhenAnyValue(x => x.Comment)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(_commentTextBox, x => x.Text)
            .DisposeWith(d);

        _commentTextBox
            .WhenAnyValue(x => x.Text)
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(viewModel, x => x.Comment)
            .DisposeWith(d);
    }

    private protected override void DoubleLeftMouseDown()
    {
        if (_commentTextBox is null)
        {
            return;
        }

        _commentTextBox.IsHitTestVisible = true;
        _commentTextBox.Focus();
    }

    private void HandleCommentTextBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        textBox.IsHitTestVisible = false;
    }

    private void HandleUnloaded(object? sender, RoutedEventArgs e)
    {
        // Detaches the LostFocus handler added in FindTemplateParts; loading again re-attaches it.
        if (_commentTextBox is not null)
        {
            _commentTextBox.LostFocus -= HandleCommentTextBoxLostFocus;
        }
    }
}
