/*
 * Edits a single step property value in a script editor control. On activation, it pushes the
 * value's text into the editor and writes edited text back as the value's expression. It also
 * shows the value's errors on an icon and its tooltip, and shows each action button only while its
 * command can execute. Every binding and interaction registration is disposed with the activation
 * scope, so all of them live only while the view is active.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("DefaultStepPropertyView")]
public partial class DefaultStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{

    public DefaultStepPropertyView()
    {
        InitializeComponent();
        // The theme is copied once when the view is constructed, outside the activation block, so
        // it is not rebound on later activations.
        this.PropertyValueEditor.AppTheme = Studio.Settings.ApplicationSettings.Default.AppTheme;

            this.WhenActivated((d) =>
            {
                // The editor shows the value's text; typed text becomes the value's expression
                // (none when cleared) once it has rested for 700 ms, on the main thread.
                this.OneWayBind(
                        this.ViewModel,
                        x => x.StepPropertyValue.ValueRepresentation,
                        x => x.PropertyValueEditor.Document.Text,
                        text => text ?? string.Empty)
                    .DisposeWith(d);
                // Skip(1) drops the text emitted at subscription. The Where filter discards text
                // equal to the current representation, such as text the binding above just pushed,
                // so a write does not echo back. Typing "a" then "ab" within 700 ms produces one
                // write of "ab". Whitespace-only text clears the expression to null.
                this.WhenAnyValue(x => x.PropertyValueEditor.Document.Text)
                    .Skip(1)
                    .Throttle(TimeSpan.FromMilliseconds(700), RxApp.MainThreadScheduler)
                    .Where(text => this.ViewModel is not null && text != (this.ViewModel.StepPropertyValue.ValueRepresentation ?? string.Empty))
                    .Subscribe(text => this.ViewModel!.StepPropertyValue.Expression = string.IsNullOrWhiteSpace(text) ? null : text)
                    .DisposeWith(d);
                this.OneWayBind(this.ViewModel, x => x.ScriptContext, x => x.PropertyValueEditor.ScriptContext)
                    .DisposeWith(d);
                this.OneWayBind(this.ViewModel, x => x.ScriptDocument, x => x.PropertyValueEditor.ScriptDocument)
                    .DisposeWith(d);
                this.OneWayBind(this.ViewModel, x => x.StepPropertyValue, x => x.PropertyValueEditor.StepPropertyValue)
                    .DisposeWith(d);
                // Error state is moved to the main thread before it touches the icon control.
                this.WhenAnyValue(x => x.ViewModel.StepPropertyValue.HaveErrors)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, x => x.PropertyErrorIcon.IsVisible)
                    .DisposeWith(d);
                this.WhenAnyValue(x => x.ViewModel.StepPropertyValue.ErrorString)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(error => { ToolTip.SetTip(this.PropertyErrorIcon, error); })
                    .DisposeWith(d);
                // The bound button works like the two below: it is visible only while the
                // command's CanExecute is true.
                this.BindCommand(
                        this.ViewModel,
                        x => x.EditProperty,
                        x => x.EditPropertyButton)
                    .DisposeWith(d);
                this.WhenAnyObservable(x => x.ViewModel.EditProperty.CanExecute)
                    .BindTo(this, x => x.EditPropertyButton.IsVisible)
                    .DisposeWith(d);
                // Interaction handlers are registered with the same scope as the bindings, so they
                // are removed when the view deactivates.
                this.BindShowEditorDialogInteraction()
                    .DisposeWith(d);
                // A path property's edit button opens the file or folder picker.
                this.BindShowFileDialogInteraction()
                    .DisposeWith(d);
                this.BindShowDirectoryDialogInteraction()
                    .DisposeWith(d);
                this.BindCommand(
                        this.ViewModel,
                        x => x.SelectUiOrWebElement,
                        x => x.SelectUiOrWebElementButton)
                    .DisposeWith(d);
                this.WhenAnyObservable(x => x.ViewModel.SelectUiOrWebElement.CanExecute)
                    .BindTo(this, x => x.SelectUiOrWebElementButton.IsVisible)
                    .DisposeWith(d);
                this.BindShowElementSelectorInteraction()
                    .DisposeWith(d);
                this.BindShowElementSelectorErrorInteraction()
                    .DisposeWith(d);
                this.BindHideWindowInteraction()
                    .DisposeWith(d);
                // The SelectImage command is bound to the screen-region button.
                this.BindCommand(
                        this.ViewModel,
                        x => x.SelectImage,
                        x => x.selectScreenRegionButton)
                    .DisposeWith(d);
                this.WhenAnyObservable(x => x.ViewModel.SelectImage.CanExecute)
                    .BindTo(this, x => x.selectScreenRegionButton.IsVisible)
                    .DisposeWith(d);
                this.BindShowScreenRegionSelectorInteraction()
                    .DisposeWith(d);

            });

    }
}
