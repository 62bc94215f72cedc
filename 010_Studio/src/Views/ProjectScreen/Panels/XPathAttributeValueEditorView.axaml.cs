/*
 * Edits an XPathAttribute's Value as plain text through a two-way binding to the editor's Text,
 * which exists only while the view is active and is disposed with it.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using VALVINOR.XPath;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XPathAttributeValueEditorView")]
public partial class XPathAttributeValueEditorView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeValueEditorView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this
                .Bind(ViewModel, vm => vm.Value, v => v.valueEditor.Text)
                .DisposeWith(d);
        });
    }
}
