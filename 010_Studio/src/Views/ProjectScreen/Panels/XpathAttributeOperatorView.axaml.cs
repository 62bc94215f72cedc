/*
 * Lets the user pick an XPathAttribute's Operator from a combo box that lists every
 * XPathAttributeOperator value.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using VALVINOR.XPath;
using VALVINOR.XPath.Enums;
using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XpathAttributeOperatorView")]
public partial class XpathAttributeOperatorView : ReactiveUserControl<XPathAttribute>
{
    public XpathAttributeOperatorView()
    {
        InitializeComponent();
        operatorComboBox.ItemsSource = Enum.GetValues<XPathAttributeOperator>();
        // The first enum value is shown until activation binds SelectedItem to the view model's
        // Operator.
        operatorComboBox.SelectedIndex = 0;

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.Operator, v => v.operatorComboBox.SelectedItem)
                .DisposeWith(d);
        });
    }
}
