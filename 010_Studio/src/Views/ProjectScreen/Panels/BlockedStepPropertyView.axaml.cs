/*
 * Shows a step property's value as text in a separate editor control, with an error icon and
 * buttons for editing the value and picking a UI or web element. Everything is wired inside
 * WhenActivated, and each binding and interaction subscription is added to the activation's
 * disposable, so all of them end when the view deactivates. The view model's error state and its
 * two commands' CanExecute streams decide what the user sees, while the dialog and
 * element-selector interactions are registered here for the view model's commands to use.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    [ViewContract("BlockedStepPropertyView")]
    public partial class BlockedStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
    {
        public BlockedStepPropertyView()
        {
            // Loads the XAML first, so the named controls used by the bindings below already
            // exist.
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // One-way, so text in the editor control is never written back into the property
                // value.
                this.OneWayBind(ViewModel, vm => vm.StepPropertyValue.ValueRepresentation, v => v.PropertyValueBlockedEditor.Text)
                    .DisposeWith(d);

                // Binding to handle errors.
                this.WhenAnyValue(v => v.ViewModel.StepPropertyValue.HaveErrors)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, v => v.propertyErrorIcon.IsVisible)
                    .DisposeWith(d);

                // Delivered on the main thread because ToolTip.SetTip changes a UI control.
                this.WhenAnyValue(v => v.ViewModel.StepPropertyValue.ErrorString)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x => ToolTip.SetTip(propertyErrorIcon, x))
                    .DisposeWith(d);

                // Bind in the edit button.
                this.BindCommand(ViewModel, vm => vm.EditProperty, v => v.EditPropertyButton)
                    .DisposeWith(d);
                // The button is hidden, not just disabled, whenever EditProperty cannot run.
                this.WhenAnyObservable(v => v.ViewModel.EditProperty.CanExecute)
                    .BindTo(this, v => v.EditPropertyButton.IsVisible)
                    .DisposeWith(d);
                this.BindShowEditorDialogInteraction()
                    .DisposeWith(d);
                // A path property's edit button opens the file or folder picker.
                this.BindShowFileDialogInteraction()
                    .DisposeWith(d);
                this.BindShowDirectoryDialogInteraction()
                    .DisposeWith(d);

                // Bind in the "Select UI Element" button.
                this.BindCommand(ViewModel, vm => vm.SelectUiOrWebElement, v => v.SelectUiOrWebElementButton)
                    .DisposeWith(d);
                // As with the edit button, visibility follows the command's CanExecute value.
                this.WhenAnyObservable(v => v.ViewModel.SelectUiOrWebElement.CanExecute)
                    .BindTo(this, v => v.SelectUiOrWebElementButton.IsVisible)
                    .DisposeWith(d);
                this.BindShowElementSelectorInteraction()
                    .DisposeWith(d);
                this.BindShowElementSelectorErrorInteraction()
                    .DisposeWith(d);
                this.BindHideWindowInteraction()
                  .DisposeWith(d);
            });
        }
    }
}
