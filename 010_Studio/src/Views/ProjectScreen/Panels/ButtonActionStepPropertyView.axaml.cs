/*
 * Lets the user read a hot key through a single button bound to the view model's ReadHotKey
 * command, and registers the hot-key reader interaction. Both subscriptions live only while the
 * view is activated.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    [ViewContract("ButtonActionStepPropertyView")]
    public partial class ButtonActionStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
    {
        public ButtonActionStepPropertyView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // Unlike the other property views, no visibility binding is added, so this button
                // stays shown whatever the command's CanExecute is.
                this.BindCommand(ViewModel, vm => vm.ReadHotKey, v => v.ReadButton)
                    .DisposeWith(d);
                this.BindShowHotKeyReaderInteraction()
                    .DisposeWith(d);
            });
        }
    }
}
