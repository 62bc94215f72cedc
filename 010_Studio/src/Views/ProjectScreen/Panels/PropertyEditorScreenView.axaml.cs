/*
 * Hosts a routed property editor inside its own window. On activation it binds the view model's
 * router to the view host and shows the switch button only while its command can execute. It wires
 * the switch and OK buttons to their commands, closes the window on Escape or whenever the accept
 * command produces a value, and registers information and error message handlers that pass text
 * and the window title to MessageBoxes. Every binding and handler is disposed when the view
 * deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Studio.ViewModels.Editors;
using Studio.Interactions;
using Studio.Localization;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("PropertyEditorScreenView")]
public partial class PropertyEditorScreenView : ReactiveUserControl<PropertyEditorScreenViewModel>
{
    internal RoutedViewHost viewHost;
    internal Button switchEditorButton;
    internal Button okButton;

    public PropertyEditorScreenView()
    {
        this.InitializeComponent();

        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Router, v => v.viewHost.Router)
                .DisposeWith(d);
            // Switch follows only the CanExecute of the command currently set, and a null command
            // maps to false, which keeps the button hidden.
            this.WhenAnyValue(v => v.ViewModel.SwitchEditorMode)
                .Select(command => command?.CanExecute ?? Observable.Return(false))
                .Switch()
                .BindTo(this, v => v.switchEditorButton.IsVisible)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.SwitchEditorMode, v => v.switchEditorButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.AcceptChangesCommand, v => v.okButton)
                .DisposeWith(d);
            
            // Escape presses reaching the window directly or by bubbling (already-handled events
            // excluded) are merged with every accept command result, so either one closes the
            // window.
            Observable.Merge(this.GetWindow()!.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble, false)
                    .Where(e => e.Key == Key.Escape).Select(_ => Unit.Default),
                    this.WhenAnyObservable(v => v.ViewModel!.AcceptChangesCommand))
                .Subscribe(_ =>
                {
                    this.GetWindow()!.Close();
                })
                .DisposeWith(d);
            
            // The handler runs on the main thread scheduler; the ShowAsync call is not awaited, so
            // the output is set at once and the interaction completes before the dialog closes.
            MessageInteractions.Information.RegisterHandler(context =>
            {
                return Observable.Start(() =>
                {
                    var w = this.GetWindow()!;
                    MessageBoxes.ShowAsync(w, context.Input, w.Title, ButtonEnum.Ok, Icon.None);
                    context.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            }).DisposeWith(d);
            
            MessageInteractions.UnhandledObservableError.RegisterHandler(interaction =>
            {
                return Observable.Start(() =>
                {
                    var w = this.GetWindow()!;
                    MessageBoxes.ShowErrorAsync(w, interaction.Input, w.Title);
                    interaction.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            }).DisposeWith(d);
        });
    }

    /// <summary>
    /// Loads XAML only when asked, then looks up named controls; a missing name scope or control
    /// leaves the field null.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        viewHost = this.FindNameScope()?.Find<RoutedViewHost>("viewHost");
        switchEditorButton = this.FindNameScope()?.Find<Button>("switchEditorButton");
        okButton = this.FindNameScope()?.Find<Button>("okButton");
    }
}
