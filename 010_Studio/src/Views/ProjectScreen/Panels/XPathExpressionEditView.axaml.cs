/*
 * Edits an XPathAttribute's Value in an expression editor and flags it with an error icon. On
 * activation it finds the enclosing XPathPropertyEditorView, passes that view model's
 * ScriptContext to the editor, and takes from its ContextAnalyzeErrors the first error whose
 * Attribute is this view's own ViewModel.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using VALVINOR.XPath;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XPathAttributeExpressionEditorView")]
public partial class XPathAttributeExpressionEditorView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeExpressionEditorView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Value, v => v.expressionEditor.Document.Text)
                .DisposeWith(d);

            // The null-forgiving lookup assumes this view is always placed inside an
            // XPathPropertyEditorView.
            var xpathEditorView = this.FindAncestorOfType<XPathPropertyEditorView>()!;

            xpathEditorView.WhenAnyValue(v => v.ViewModel!.ScriptContext)
                .BindTo(this, v => v.expressionEditor.ScriptContext)
                .DisposeWith(d);

            var errorsSource = xpathEditorView.WhenAnyValue(v => v.ViewModel!.ContextAnalyzeErrors)
                .WhereNotNull()
                .Select(errors => errors.FirstOrDefault(error => error.Attribute == ViewModel));

            errorsSource
                .Select(error => error != null)
                .BindTo(this, v => v.errorIcon.IsVisible)
                .DisposeWith(d);

            // Only a found error updates the tooltip, so when the icon is hidden its tip still
            // holds the last message.
            errorsSource
                .WhereNotNull()
                .Select(error => error.Message)
                .Subscribe(message =>
                {
                    ToolTip.SetTip(errorIcon, message);
                })
                .DisposeWith(d);
        });
    }
}
