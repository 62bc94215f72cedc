/*
 * Runs a rename dialog where the user types a new name for an entity and sees its current name,
 * reference count and a warning when the name is not unique. After the XAML loads, the controls
 * are looked up by name into fields. When the view activates, those fields are bound to the view
 * model. The hosting window closes with true once Replace runs, or with false on Cancel or Escape.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;
using Avalonia.Input;

namespace Studio.Views.ProjectScreen.Tools
{
    public class RenameVariableView : ReactiveUserControl<RenameVariableViewModel>
    {
        internal TextBlock variableToRenameTextBlock;
        internal TextBox newVariableNameTextBox;
        internal TextBlock referenceCountTextBlock;
        internal TextBlock notUnique_TextBlock;
        internal Button replaceButton;
        internal Button cancelButton;

        public RenameVariableView()
        {
            // Must run before activation, because the bindings dereference the fields it fills.
            InitializeComponent();
            // Every subscription is disposed through d on deactivation. The close stream only
            // reacts to Escape when the tunnelling key event's source is the window itself.
            this.WhenActivated(d =>
            {
                this.Bind(ViewModel, vm => vm.NewEntityName, v => v.newVariableNameTextBox.Text).DisposeWith(d);
                // Pressing Enter runs Replace just like the button does, and InvokeCommand skips
                // execution while Replace cannot execute.
                newVariableNameTextBox.GetObservable(KeyDownEvent)
                    .Where(e => e.Key == Key.Enter)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, v => v.ViewModel.Replace)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ReferenceCount, v => v.referenceCountTextBlock.Text, count => string.Format(UIElements.RenameVariableView_References_Format, count)).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.Replace, v => v.replaceButton).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.NameOfEntityToRename, v => v.variableToRenameTextBlock.Text).DisposeWith(d);

                // Close View
                Observable.Merge(
                        this.WhenAnyObservable(v => v.ViewModel.Replace).Select(_ => true),
                        this.cancelButton.GetObservable(Button.ClickEvent).Select(_ => false),
                        this.GetWindow()
                            .GetObservable(KeyDownEvent, RoutingStrategies.Tunnel)
                            .Where(e => e.Source is Window && e.Key == Key.Escape)
                            .Select(_ => false))
                    .Subscribe(dialogResult => this.GetWindow().Close(dialogResult))
                    .DisposeWith(d);
                // The warning shows only while Unique is false.
                this.OneWayBind(ViewModel, vm => vm.Unique, v => v.notUnique_TextBlock.IsVisible, unique => !unique).DisposeWith(d);
            });
        }
        /// <summary>
        /// When loadXaml is false, the lookups run against the existing name scope, and a missing
        /// scope leaves every field null.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            // Find controls
            this.variableToRenameTextBlock = this.FindNameScope()?.Find<TextBlock>("variableToRenameTextBlock");
            this.newVariableNameTextBox = this.FindNameScope()?.Find<TextBox>("newVariableNameTextBox");
            this.referenceCountTextBlock = this.FindNameScope()?.Find<TextBlock>("referenceCountTextBlock");
            this.notUnique_TextBlock = this.FindNameScope()?.Find<TextBlock>("notUnique_TextBlock");
            this.replaceButton = this.FindNameScope()?.Find<Button>("replaceButton");
            this.cancelButton = this.FindNameScope()?.Find<Button>("cancelButton");
        }
    }
}
