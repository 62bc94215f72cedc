/*
 * Shows the view model's object as selectable ToString() text with a word-wrap check box. On
 * activation the check box is two-way bound to EnableWordWrap. The same flag is then mapped one
 * way onto the text block as Wrap or NoWrap, so toggling the box rewraps the text.
 */
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;
using System.Reactive.Disposables;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser;

[ViewContract("ObjectTextRepresentation")]
public partial class ObjectRepresentationTextView : ReactiveUserControl<ObjectRepresentationViewModel>
{
    public ObjectRepresentationTextView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, vm => vm.EnableWordWrap, v => v.EnableWordWrapCheckBox.IsChecked).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ObjectToRepresent, v => v.ObjectRepresentationTextBox.Text,
                obj => obj.ToString()).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.EnableWordWrap, v => v.ObjectRepresentationTextBox.TextWrapping,
                wrap => wrap ? TextWrapping.Wrap : TextWrapping.NoWrap).DisposeWith(d);
        });
    }
}
