/*
 * Shows an attribute's value as text in a grid cell and flags it with an error icon when the
 * enclosing property editor reports an analysis error for this attribute. All bindings are created
 * on activation and disposed on deactivation.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using VALVINOR.XPath;
using UI.Controls;

namespace Studio.Views.ProjectScreen.Panels;

public partial class XPathAttributeCellPreviewView : ReactiveUserControl<XPathAttribute>
{
    public XPathAttributeCellPreviewView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Value, v => v.valueTextBlock.Text)
                .DisposeWith(d);
            
            // The editor is found by walking up the visual tree, which works only once the control
            // is attached, hence inside WhenActivated. Its error list is searched for the first
            // entry whose Attribute equals this cell's ViewModel under ==.
            var error = this.FindAncestorOfType<XPathPropertyEditorView>()
                .WhenAnyValue(x => x.ViewModel.ContextAnalyzeErrors)
                .WhereNotNull()
                .Select(errors => errors.FirstOrDefault(error => error.Attribute == ViewModel));
            
            // A null result from FirstOrDefault hides the icon, and any match shows it.
            error.Select(error => error != null)
                .BindTo(this, v => v.errorIcon.IsVisible)
                .DisposeWith(d);
            
            // Nulls are filtered out here, so the tooltip is only written while an error is
            // present.
            error
                .WhereNotNull()
                .Select(e => e.Message)
                .Subscribe(message =>
                {
                    errorIcon.SetValue(Avalonia.Controls.ToolTip.TipProperty, message);
                })
                .DisposeWith(d);
        });
    }
}
