/*
 * Shows an XPathAttribute through a nested view host, passing the attribute on as the host's view
 * model and choosing the expression editor view or the value editor view from its
 * IsCSharpExpression flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using VALVINOR.XPath;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Studio.Views.ProjectScreen.Panels;

public class XPathAttributeCellEditHostView : ReactiveUserControl<XPathAttribute>
{
    internal ViewModelViewHost viewHost;

    public XPathAttributeCellEditHostView()
    {
        this.InitializeComponent();
        this.WhenActivated(d =>
        {
            // Both bindings track changes, so toggling IsCSharpExpression makes the host resolve
            // the other editor for the same attribute.
            this.WhenAnyValue(v => v.ViewModel)
                .BindTo(this, v => v.viewHost.ViewModel)
                .DisposeWith(d);
            //not gonna bother with passing the contract string as an observable, instead update all editors when the text mode changes
            this.OneWayBind(ViewModel, vm => vm.IsCSharpExpression, v => v.viewHost.ViewContract,
                    isExpression => isExpression ? "XPathAttributeExpressionEditorView" : "XPathAttributeValueEditorView")
                .DisposeWith(d);
        });
    }
    
    /// <summary>
    /// viewHost stays null if the loaded XAML has no control with that name.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        viewHost = this.FindNameScope()?.Find<ViewModelViewHost>("viewHost");
    }
}
