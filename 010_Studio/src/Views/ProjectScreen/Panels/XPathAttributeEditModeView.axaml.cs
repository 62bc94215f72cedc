/*
 * Provides the per-row toggle that switches an attribute between a C# expression and plain text.
 * The toggle's checked state is bound two-way to IsCSharpExpression. Its tooltip names the mode it
 * would switch to. It is visible while the pointer is over the enclosing grid row or while the
 * attribute is in code mode.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using VALVINOR.XPath;
using Studio.Localization;
using UI.Controls;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("XPathAttributeEditModeView")]
public partial class XPathAttributeEditModeView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeEditModeView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Two-way binding, so clicking the toggle writes IsCSharpExpression back to the
            // attribute.
            this.Bind(ViewModel, vm => vm.IsCSharpExpression, v => v.edidorModeToggle.IsChecked)
                .DisposeWith(d);
            
            // The tooltip offers the opposite mode: when IsCSharpExpression is true it names the
            // text editor, and when false the code editor.
            this.WhenAnyValue(x => x.ViewModel.IsCSharpExpression)
                .Subscribe(isCSharp => edidorModeToggle.SetValue(Avalonia.Controls.ToolTip.TipProperty, isCSharp ? UIElements.PropertyEditor_XPathAttributes_SwitchToTextEditor : UIElements.PropertyEditor_XPathAttributes_SwitchToCodeEditor))
                .DisposeWith(d);
            
            // The row lookup needs the control to sit inside a DataGridRow at activation. Both
            // WhenAnyValue sources emit their current values immediately, so CombineLatest sets
            // visibility right away. For example, pointer away and text mode gives false, hiding
            // the toggle, while code mode keeps it shown regardless of pointer.
            this.FindAncestorOfType<Avalonia.Controls.DataGridRow>()
                .WhenAnyValue(row => row.IsPointerOver)
                .CombineLatest(this.WhenAnyValue(v => v.ViewModel.IsCSharpExpression),
                    (isPointerOver, isCode) => isPointerOver || isCode)
                .BindTo(this, v => v.IsVisible)
                .DisposeWith(d);
        });
    }
}
