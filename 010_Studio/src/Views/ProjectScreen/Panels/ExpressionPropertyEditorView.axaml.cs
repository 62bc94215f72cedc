/*
 * Binds the property editor panel to its view model while the view is active. It keeps the
 * code/expression radio buttons and the editor text in sync with the view model, and feeds the
 * editor and the variables list the same script context. Double-tapping a variable inserts its
 * text at the caret. Ctrl+D and Ctrl+Enter anywhere in the window run the accept command. Three
 * view-model interactions open message boxes on the UI thread. Every subscription is tied to the
 * activation scope, so all of them are dropped when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using AvaloniaEdit.CodeCompletion;

using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Logic;

using Studio.Assistive.Items;
using Studio.Controls.Editors;
using Studio.Localization;
using Studio.ViewModels.Editors;

using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

using ReactiveUI;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ExpressionPropertyEditorView : ReactiveUserControl<ExpressionPropertyEditorViewModel>
    {
        public ExpressionPropertyEditorView()
        {
            InitializeComponent();
            
            // Each binding or subscription is added to d, so deactivation disposes it and the next
            // activation creates it again.
            this.WhenActivated(d => {
                this.OneWayBind(this.ViewModel, vm => vm.CanSwitchToCodeEditor, v => v.codeEditorTogglePanel.IsVisible)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel, vm => vm.IsEditingCode, v => v.codeEditorRadioButton.IsChecked)
                    .DisposeWith(d);

                // Both radio buttons read the one IsEditingCode flag, and this one gets the
                // negated value, so exactly one of them shows as checked.
                this.OneWayBind(this.ViewModel, vm => vm.IsEditingCode, v => v.expressionEditorRadioButton.IsChecked,
                    isEditingCode => !isEditingCode)
                    .DisposeWith(d);

                // A click pushes a fixed true or false rather than reading IsChecked, so clicking
                // the button that is already selected writes the same value again.
                this.codeEditorRadioButton.GetObservable(Button.ClickEvent)
                    .Select(_ => true)
                    .BindTo(this, v => v.ViewModel.IsEditingCode)
                    .DisposeWith(d);

                this.expressionEditorRadioButton.GetObservable(Button.ClickEvent)
                    .Select(_ => false)
                    .BindTo(this, v => v.ViewModel.IsEditingCode)
                    .DisposeWith(d);

                this.BindInteraction(this.ViewModel,
                    vm => vm.ShowCodeEditorMessage,
                    ShowCodeEditorMessageHandler)
                    .DisposeWith(d);

                this.BindInteraction(this.ViewModel,
                    vm => vm.ShowExpressionEditorMessage,
                    ShowExpressionEditorMessageHandler)
                    .DisposeWith(d);

                // This two-way binding keeps Expression and the editor text equal, so the variable
                // insertion below can edit Expression and rely on the editor showing the result.
                this.Bind(this.ViewModel,
                    vm => vm.Expression,
                    v => v.editorElement.Document.Text)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.ScriptDocument,
                    v => v.editorElement.ScriptDocument)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.ScriptContext,
                    v => v.editorElement.ScriptContext)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.StepPropertyValue,
                    v => v.editorElement.StepPropertyValue)
                    .DisposeWith(d);

                this.WhenAnyValue(v => v.enableWordWrapCheckBox.IsChecked)
                    .BindTo(this, v => v.editorElement.WordWrap)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.ScriptContext,
                    v => v.variablesControl.Context)
                    .DisposeWith(d);

                // These labels read through StepPropertyValue.Property, and each one is refreshed
                // when any link in that chain changes.
                this.OneWayBind(this.ViewModel,
                    vm => vm.StepPropertyValue.Property.ScreenName,
                    v => v.propertyScreenNameLabel.Content)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.StepPropertyValue.Property.TypeRepresentation,
                    v => v.propertyTypeLabel.Content)
                    .DisposeWith(d);

                this.OneWayBind(this.ViewModel,
                    vm => vm.StepPropertyValue.Property.ShortDescription,
                    v => v.propertyDescriptionLabel.Text)
                    .DisposeWith(d);

                // handledEventsToo is set so that double-taps an inner item control already marked
                // handled still arrive here. Taps whose source has no VariableElement as its
                // DataContext are ignored.
                this.variablesControl.GetObservable(InputElement.DoubleTappedEvent, handledEventsToo: true)
                    .Subscribe(x =>
                    {
                        if (x.Source is Control source
                            && source.DataContext is VariableElement variable
                            && this.ViewModel is not null)
                        {
                            var expression = this.ViewModel.Expression;

                            // The variable's SettableValue is spliced in at the editor's caret
                            // offset. For example, Expression "ab" with the caret at 1 and value
                            // "x" becomes "axb".
                            this.ViewModel.Expression = expression.Insert(
                                this.editorElement.CaretOffset,
                                variable.SettableValue);
                        }
                    })
                    .DisposeWith(d);
                
                // The subscription is on the window, so the shortcuts work wherever focus sits
                // inside it. The filter needs exactly the Control modifier, so Ctrl+Shift+D does
                // not match. Publish().RefCount() lets both shortcut pipelines share one window
                // subscription.
                var keyDown = VisualExtensions.GetWindow(this)
                    .GetObservable(InputElement.KeyDownEvent)
                    .Where(e =>
                    {
                        return e.KeyModifiers is KeyModifiers.Control;
                    })
                    .Publish().RefCount();

                keyDown.Where(e => e.Key is Key.D)
                    .Do(e =>
                    {
                        // Marking the event handled stops handlers later in the route from also
                        // acting on the shortcut.
                        e.Handled = true;
                    })
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, v => v.ViewModel.AcceptChangesCommand)
                    .DisposeWith(d);

                keyDown.Where(e => e.Key is Key.Enter)
                    .Do(e =>
                    {
                        e.Handled = true;

                        // Unlike Ctrl+D, Ctrl+Enter copies the editor text into Expression before
                        // accepting, so the command sees the text as it is currently shown.
                        // InvokeCommand runs the command only when it can execute.
                        this.ViewModel.Expression = this.editorElement.Document.Text;
                    })
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, v => v.ViewModel.AcceptChangesCommand)
                    .DisposeWith(d);

                this.BindInteraction(this.ViewModel!, 
                    vm => vm.ShowXPathParseError,
                    ShowXPathParseErrorHandler)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// ShowAsync is not awaited, so the output is set as soon as the box is opened and the
        /// interaction completes without waiting for the user to close it.
        /// </summary>
        private IObservable<Unit> ShowCodeEditorMessageHandler(IInteractionContext<Unit, Unit> context)
        {
            return Observable.Start(() =>
            {
                MessageBoxes.ShowAsync(
                    VisualExtensions.GetWindow(this),
                    Messages.MessageBox_PropertyEditor_CodeEditorMode_Code,
                    Messages.MessageBox_PropertyEditor_CodeEditorMode_Attension,
                    ButtonEnum.Ok,
                    Icon.None);

                context.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> ShowExpressionEditorMessageHandler(IInteractionContext<Unit, Unit> context)
        {
            return Observable.Start(() =>
            {
                MessageBoxes.ShowAsync(
                    VisualExtensions.GetWindow(this),
                    Messages.MessageBox_PropertyEditor_CodeEditorMode_Expression,
                    Messages.MessageBox_PropertyEditor_CodeEditorMode_Attension,
                    ButtonEnum.Ok,
                    Icon.None);

                context.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The interaction input is inserted into the localized error message template through
        /// string.Format.
        /// </summary>
        private IObservable<Unit> ShowXPathParseErrorHandler(IInteractionContext<string, Unit> context)
        {
            return Observable.Start(() =>
            {
                MessageBoxes.ShowAsync(
                    VisualExtensions.GetWindow(this),
                    string.Format(
                        Messages.MessageBox_XPathEditor_XPathFormatError_Message,
                        context.Input),
                    Messages.MessageBox_XPathEditor_XPathFormatError_Caption,
                    ButtonEnum.Ok,
                    Icon.None);
                
                context.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Once the editor is loaded, focus goes to its text area so the user can type right away.
        /// </summary>
        private void EditorElement_Loaded(object sender, RoutedEventArgs e)
        {
            this.editorElement.TextArea.Focus();
        }
    }
}
