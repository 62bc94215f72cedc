/*
 * Shows an XPathAttribute's Name in a text box and writes edits back through a two-way binding
 * that is created on each activation and disposed on deactivation.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using VALVINOR.XPath;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XPathAttributeNameView")]
public partial class XPathAttributeNameView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeNameView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Name,
                    v => v.nameAttribute.Text)
                .DisposeWith(d);
        });
    }
}
