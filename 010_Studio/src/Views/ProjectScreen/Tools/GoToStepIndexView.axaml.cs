/*
 * Shows a dialog that asks for a step index between the view model's minimum and maximum. On
 * activation it binds the help text and the input's bounds one way and the typed index two way,
 * then closes the window with true after the confirm command runs or false when cancel is clicked;
 * every subscription is disposed on deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Localization;
using System.Reactive;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class GoToStepIndexView : ReactiveWindow<GoToStepIndexViewModel>
    {
        public GoToStepIndexView()
        {
            InitializeComponent();
            this.WhenActivated(
                d =>
                    {
                        // The help text is rebuilt whenever either bound changes, so a minimum of
                        // 0 and a maximum of 41 fill the format's two placeholders.
                        this.WhenAnyValue(v => v.ViewModel!.MinIndex, v => v.ViewModel!.MaxIndex, (min, max)=> string.Format(UIElements.GoToStepIndexView_HelpText_Format, min, max))
                            .BindTo(this, v => v.goToHelpTextBlock.Text)
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.MinIndex, v => v.stepIndexUpDown.Minimum, minIndex=> Convert.ToDecimal(minIndex))
                            .DisposeWith(d);
                        this.OneWayBind(this.ViewModel, vm => vm.MaxIndex, v => v.stepIndexUpDown.Maximum, maxindex=> (decimal)Convert.ToInt32(maxindex))
                            .DisposeWith(d);
                        // This binds the control's Text rather than its numeric value.
                        this.Bind(this.ViewModel, vm => vm.StepIndex, v => v.stepIndexUpDown.Text)
                            .DisposeWith(d);
                        this.BindCommand(this.ViewModel, vm => vm.ConfirmCommand, v => v.confirmButton)
                            .DisposeWith(d);

                        // The command observable emits after each execution of the confirm
                        // command, so confirming closes the window with true only once the command
                        // has run.
                        Observable.Merge(
                            this.WhenAnyObservable(v => v.ViewModel!.ConfirmCommand).Select(_ => true),
                            cancelButton.GetObservable(Avalonia.Controls.Button.ClickEvent).Select(_ => false))
                            .Subscribe(dialogResult => Close(dialogResult))
                            .DisposeWith(d);

                        // Focus is set after the bindings, so the input is ready for typing when
                        // the dialog appears.
                        this.stepIndexUpDown.Focus();
                    });
        }
    }
}
