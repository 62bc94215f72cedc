/*
 * Shows the remove control for one script Parameter and, while the view is active, turns each
 * click on its remove button into the enclosing parameters panel's RemoveParameterCommand.
 */
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using VALVINOR.Logic;
using Studio.Localization;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace Studio.Views.ProjectScreen.Panels
{
    [ViewContract(nameof(ScriptParameterRemoveView))]
    public partial class ScriptParameterRemoveView : ReactiveUserControl<Parameter>
    {
        public ScriptParameterRemoveView()
        {
            this.InitializeComponent();
            this.WhenActivated(d =>
            {
                // The panel is looked up on activation, when this control sits in the visual tree,
                // and the command is taken from that panel's view model.
                var parentView = this.FindAncestorOfType<ScriptParametersPanelView>();
                // Disposed with the activation scope, so the subscription ends on deactivation and
                // a later activation does not stack a second one.
                _ = this.RemoveButton.GetObservable(Button.ClickEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
          .Do(e =>
          {
              // Marking the click handled stops it bubbling on to ancestor controls.
              e.Handled = true;
          })
          .Select(_ => Unit.Default)
          .WhereNotNull()
          .InvokeCommand(parentView, v => v.ViewModel.RemoveParameterCommand)
          .DisposeWith(d);
            });
        }
    }
}
