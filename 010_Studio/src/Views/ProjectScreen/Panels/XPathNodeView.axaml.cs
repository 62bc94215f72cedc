/*
 * Shows an XPath node's path as a label, binds its name two-way to a text box, and shows an error
 * icon with a tooltip of this node's errors from the enclosing editor's analysis.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using UI.Controls;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XPathNodeView")]
public partial class XPathNodeView : ReactiveUserControl<VALVINOR.XPath.XPathNode>
{
	public XPathNodeView()
	{
		InitializeComponent();

		this.WhenActivated(
			d => {
				this.OneWayBind(ViewModel, vm => vm.XPath, v => v.labelXpathNode.Content)
					.DisposeWith(d);

				this.Bind(ViewModel, vm => vm.Name, v => v.textBoxXpathNode.Text)
					.DisposeWith(d);

				// Activation needs an XPathPropertyEditorView ancestor, and errors are matched to
				// this node by reference equality.
				var errorsObs = this.FindAncestorOfType<XPathPropertyEditorView>()!
												.WhenAnyValue(v => v.ViewModel!.ContextAnalyzeErrors)
												.WhereNotNull()
												.Select(errors => errors.Where(error => error.Node == ViewModel));
				
				errorsObs.Select(errors => errors.Any()).BindTo(this, v => v.errorIcon.IsVisible)
					.DisposeWith(d);
				
				// The tooltip only changes when errors exist; once they clear, the icon hides but
				// keeps its old text.
				errorsObs.Where(errors => errors.Any()).Select(errors => string.Join(Environment.NewLine, errors.Select(error => error.Message)))
					.Subscribe(message => ToolTip.SetTip(errorIcon, message))
					.DisposeWith(d);
			});
	}
}
