/*
 * Edits one ExecutableStep through ReactiveUI bindings: its tips, options list, name, enabled
 * flag, visible input and output property values, and exception-handling mode with retry count.
 * InitializeComponent fills the named control fields first, and every binding and subscription is
 * then made inside WhenActivated and disposed together when the view deactivates. The
 * script-button command, picking a step by hovering, and the jump-target checks all need an
 * ancestor StepPropertiesPanelView, since its script document owns those commands and the
 * interaction. For steps derived from GoToBase, the view reads and writes the Target property
 * value to choose, check and navigate to the jump target.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Studio.Extensions;
using ReactiveUI;
using Studio.Assistive;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.ReactiveUI;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using VALVINOR.BaseActivities;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Logic;
using VALVINOR.Logic.Steps;
using DynamicData.Binding;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Avalonia.Threading;
using Avalonia.Data;
using DynamicData;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("StepProperties")]
public partial class ExecutableStepPropertiesView : ReactiveUserControl<ExecutableStep>
{
    /// <summary>
    /// These fields are filled by InitializeComponent from the control's name scope; each stays
    /// null if the scope or the named element is missing.
    /// </summary>
    internal Avalonia.Controls.Expander StepExpander;
    internal Avalonia.Controls.TextBlock StepTipTitle;
    internal Avalonia.Controls.TextBlock StepTipText;
    internal Avalonia.Controls.Button GoToKnowledgeButton;
    internal Avalonia.Controls.ListBox StepOptionsListBox;
    internal Avalonia.Controls.TextBlock StepNameLabel;
    internal Avalonia.Controls.TextBox StepNameTextBox;
    internal Avalonia.Controls.CheckBox StepEnabledCheckBox;
    internal Avalonia.Controls.TextBlock StepEnabledLabel;
    internal Avalonia.Controls.StackPanel InPropertiesPanel;
    internal Avalonia.Controls.ItemsRepeater InProperties;
    internal Avalonia.Controls.StackPanel stepSelectorPanel;
    internal Avalonia.Controls.Button stepSelectorButton;
    internal Avalonia.Controls.Button cancelStepSelectorButton;
    internal Avalonia.Controls.Button goToSelectedStepButton;
    internal Avalonia.Controls.Label stepNotFoundLabel;
    internal Avalonia.Controls.StackPanel OutPropertiesPanel;
    internal Avalonia.Controls.ItemsRepeater OutProperties;
    internal Avalonia.Controls.Button openScriptButton;
    internal Avalonia.Controls.StackPanel ExceptionHandlingOptionsPanel;
    internal Avalonia.Controls.ComboBox ExceptionHandlingModeComboBox;
    internal Avalonia.Controls.TextBlock ExceptionHandlingModeRetryCountLabel;
    internal Avalonia.Controls.NumericUpDown ExceptionHandlingModeRetryCountUpDown;

    public ExecutableStepPropertiesView()
    {
        // This must run before anything touches the control fields, including the ComboBox line
        // below and every binding in the activation block.
        InitializeComponent();

        // The ComboBox holds display strings, not enum values, which is why the
        // ExceptionHandlingMode binding further down converts in both directions.
        ExceptionHandlingModeComboBox.ItemsSource = EnumHelper.GetDisplayValues(typeof(ExceptionHandlingMode));

        this.WhenActivated(d =>
        {
            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.TipTitle,
                    v => v.StepTipTitle.Text)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.TipText,
                    v => v.StepTipText.Text)
                .DisposeWith(d);

            // The list is cleared and refilled each time StepOptions is replaced; changes made
            // inside the same collection instance do not re-run this.
            this
                .WhenAnyValue(v => v.ViewModel.StepOptions)
                .Subscribe(
                    options =>
                    {
                        StepOptionsListBox.Items.Clear();
                        foreach (StepOption option in options)
                        {
                            StepOptionsListBox.Items.Add(option);
                        }
                    }
                ).DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.SelectedOptionItem,
                    v => v.StepOptionsListBox.SelectedItem)
                .DisposeWith(d);

            // Two one-way bindings form the round trip; WhereNotNull stops the null selection
            // caused by Items.Clear from overwriting the view model's choice.
            this
                .WhenAnyValue(v => v.StepOptionsListBox.SelectedItem)
                .WhereNotNull()
                .BindTo(
                    this,
                    v => v.ViewModel.SelectedOptionItem)
                .DisposeWith(d);

            this
                .WhenAnyValue(v => v.StepOptionsListBox.ItemCount)
                .Select(count => count > 0)
                .BindTo(
                    this,
                    v => v.StepOptionsListBox.IsVisible)
                .DisposeWith(d);

            this
                .Bind(
                    ViewModel,
                    vm => vm.Text,
                    v => v.StepNameTextBox.Text,
                    TimeSpan.FromMilliseconds(500),
                    RxApp.MainThreadScheduler)
                .DisposeWith(d);

            // Steps that cannot be deleted hide the name label and box, and also the enabled label
            // and check box below.
            this
               .OneWayBind(
                   ViewModel,
                   vm => vm.CanBeDeleted,
                   v => v.StepNameLabel.IsVisible)
               .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.CanBeDeleted,
                    v => v.StepNameTextBox.IsVisible)
                .DisposeWith(d);

            this
                .Bind(
                    ViewModel,
                    vm => vm.EnableStatus,
                    v => v.StepEnabledCheckBox.IsChecked)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.CanBeDeleted,
                    v => v.StepEnabledLabel.IsVisible)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.CanBeDeleted,
                    v => v.StepEnabledCheckBox.IsVisible)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.ActivityType,
                    v => v.openScriptButton.IsVisible,
                    type => type == typeof(ExecuteScript))
                .DisposeWith(d);

            // The lookup runs at activation, when the view is attached; without that ancestor only
            // the bindings made before the early return below take effect.
            var stepPropertiesPanelView = this.FindAncestorOfType<StepPropertiesPanelView>(includeSelf: false);
            
            if (stepPropertiesPanelView is not null)
            {
                // This follows both the panel's view model and its script document, so the button
                // always gets the command that is current.
                stepPropertiesPanelView
                    .WhenAnyValue(x => x.ViewModel!.ScriptDocument.OpenScriptInNewTab)
                    .BindTo(
                        this,
                        v => v.openScriptButton.Command)
                    .DisposeWith(d);
            }

            // Switch keeps only the latest collection's change set, and AutoRefresh re-runs the
            // filter when an item's IsVisible changes. Sorting uses each value's position in the
            // Properties name order: with names [A, B, C] and visible values C and A, the list
            // shows A (0) then C (2).
            this
                .WhenAnyValue(
                    v => v.ViewModel.InPropertyValues,
                    values => values.AsObservableChangeSet())
                .Switch()
                .AutoRefresh(spv => spv.IsVisible)
                .Filter(spv => spv.IsVisible)
                .Sort(
                    SortExpressionComparer<StepPropertyValue>
                        .Ascending(spv => ViewModel!.Properties.Select(p => p.Name).IndexOf(spv.Property.Name)))
                .ToCollection()
                .BindTo(
                    this,
                    v => v.InProperties.ItemsSource)
                .DisposeWith(d);

            // This is shared by the step-selector panel, the target search and the not-found
            // label, so each reacts to the same activity type.
            IObservable<bool> isGoToStep = this
                .WhenAnyValue(v => v.ViewModel.ActivityType)
                .Select(type => type.IsAssignableTo(typeof(GoToBase)));

            // This is set up before the early return, so the panel's visibility follows the step
            // type even without a script document.
            isGoToStep
                .BindTo(
                    this,
                    v => v.stepSelectorPanel.IsVisible)
                .DisposeWith(d);

            if (stepPropertiesPanelView is null)
            {
                return;
            }

            // The panel's ViewModel is assumed to be set once the ancestor is found.
            var scriptDocument = stepPropertiesPanelView.ViewModel.ScriptDocument;
            scriptDocument
                .GetHoveredStep
                .RegisterHandler(GetHoveredStepImpl)
                .DisposeWith(d);

            // The hovered step's Id is written into the jump's Target value on the UI thread because that
            // value is bound to controls, and the interaction is completed only after the write.
            IObservable<Unit> GetHoveredStepImpl(IInteractionContext<ExecutableStep, Unit> interaction)
            {
                return Observable.StartAsync(async () =>
                {
                    await Dispatcher.UIThread.InvokeAsync(() => ViewModel!.PropertyValues.FirstOrDefault(spv => spv.Property.Name == nameof(GoToBase.Target))!.Value = interaction.Input.Id);
                    interaction.SetOutput(Unit.Default);
                    return Unit.Default;
                });
            }

            // Escape, Cancel and a click on go-to-step all end hover tracking; the go-to click
            // also navigates through its own subscription further down.
            var escapeObservable = GetEscapeKeyObservable();

            Observable
                .Merge(
                    escapeObservable,
                    cancelStepSelectorButton.GetObservable(Button.ClickEvent).Select(_ => Unit.Default),
                    goToSelectedStepButton.GetObservable(Button.ClickEvent).Select(_ => Unit.Default))
                .InvokeCommand(
                    scriptDocument,
                    doc => doc.CancelTrackingHoveredStepCommand)
                .DisposeWith(d);

            // The handler is added to the shared ApplicationSettings.Default event and removed
            // again when the subscription is disposed.
            var settingsUpdated = Observable.FromEventPattern(
                evh => ApplicationSettings.Default.SettingsUpdated += evh,
                evh => ApplicationSettings.Default.SettingsUpdated -= evh);

            // A settings change re-emits the current CanExecute value so the Condensed-view check
            // is re-evaluated; the choose-step button appears only in that view variant.
            scriptDocument.StartTrackingHoveredStepCommand.CanExecute
                .CombineLatest(settingsUpdated.Select(_ => Unit.Default).StartWith(Unit.Default), (canExecute, _) => canExecute)
                .Select(x => x && ApplicationSettings.Default.ScriptViewVariant == ScriptViewVariant.Condensed)
                .BindTo(
                    this,
                    v => v.stepSelectorButton.IsVisible)
                .DisposeWith(d);

            // The cancel button is shown exactly while the cancel command can execute.
            scriptDocument.CancelTrackingHoveredStepCommand.CanExecute
                .BindTo(
                    this,
                    v => v.cancelStepSelectorButton.IsVisible)
                .DisposeWith(d);

            // Clicking starts hover tracking; the chosen step then reaches GetHoveredStepImpl
            // through the GetHoveredStep interaction.
            stepSelectorButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => Unit.Default)
                .InvokeCommand(
                    scriptDocument,
                    doc => doc.StartTrackingHoveredStepCommand)
                .DisposeWith(d);

            // Only for jump steps: every change to any property value re-runs the search for a
            // step whose Id equals the Target value. StartWith(true) reports the target as present
            // until the search answers, and SingleOrDefault throws if more than one step matches.
            isGoToStep
                .Where(isGoToStep => isGoToStep)
                .Select(_ => this
                    .WhenAnyValue(v => v.ViewModel.PropertyValues)
                    .Select(props => props.ToObservableChangeSet())
                    .Switch()
                    .AutoRefresh(property => property.Value))
                .Switch()
                .Select(_ => scriptDocument
                    .WhenAnyValue(x => x.ScriptWalker)
                    .WhereNotNull()
                    .Select(sw => sw.FindAllStepsByCriteria(
                        null,
                        step => step.Id == GetStepGUID(),
                        true))
                    .WhereNotNull()
                    .Select(steps => steps.SingleOrDefault() is not null)
                    .StartWith(true))
                .Switch()
                .BindTo(
                    scriptDocument,
                    doc => doc.IsExecutableStepWithIdPresent)
                .DisposeWith(d);

            // Replay(1).RefCount lets the list and the panel visibility share one filtered and
            // sorted pipeline, so both see the same snapshot and sorting runs once per change.
            var outPropertyValues = this
                .WhenAnyValue(
                    v => v.ViewModel.OutPropertyValues,
                    values => values.AsObservableChangeSet())
                .Switch()
                .AutoRefresh(spv => spv.IsVisible)
                .Filter(spv => spv.IsVisible)
                .Sort(
                    SortExpressionComparer<StepPropertyValue>
                        .Ascending(spv => ViewModel!.Properties.Select(p => p.Name).IndexOf(spv.Property.Name)))
                .ToCollection()
                .Replay(1)
                .RefCount();

            outPropertyValues
                .BindTo(
                    this,
                    v => v.OutProperties.ItemsSource)
                .DisposeWith(d);

            // The output panel is hidden when no output value is visible.
            outPropertyValues
                .Select(items => items.Count > 0)
                .BindTo(
                    this,
                    v => v.OutPropertiesPanel.IsVisible)
                .DisposeWith(d);

            // WhenAnyObservable follows the command if the script document replaces it, so the
            // button's enabled state tracks the current command.
            scriptDocument
                .WhenAnyObservable(x => x.NavigateToExecutableStepByStepIdCommand.CanExecute)
                .BindTo(
                    this,
                    v => v.goToSelectedStepButton.IsEnabled)
                .DisposeWith(d);

            // For jump steps the not-found label is the inverse of the go-to button's enabled
            // state; for other steps it is never set here and keeps its markup value.
            isGoToStep
                .Where(isGoToStep => isGoToStep)
                .Select(_ => this.WhenAnyValue(
                    v => v.goToSelectedStepButton.IsEnabled,
                    enabled => !enabled))
                .Switch()
                .BindTo(
                    this,
                    v => v.stepNotFoundLabel.IsVisible)
                .DisposeWith(d);

            // The current Target string is read at click time and passed as the navigation
            // command's parameter.
            goToSelectedStepButton
                .GetObservable(Button.ClickEvent)
                .Select(_ => GetStepGUID())
                .InvokeCommand(scriptDocument, doc => doc.NavigateToExecutableStepByStepIdCommand)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.AllowsExceptionHandling,
                    v => v.ExceptionHandlingOptionsPanel.IsVisible)
                .DisposeWith(d);

            // The view model's enum is shown as its display string, and the selected string is
            // turned back into the enum; the cast relies on the items set in the constructor being
            // strings.
            this
                .Bind(
                    ViewModel,
                    vm => vm.ExceptionHandlingMode,
                    v => v.ExceptionHandlingModeComboBox.SelectedItem,
                    EnumHelper.GetDisplayValue,
                    o => EnumHelper.ConvertFromDisplayValue<ExceptionHandlingMode>((string)o!))
                .DisposeWith(d);

            // The retry-count label and the number box below are shown only in Retry mode.
            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.ExceptionHandlingMode,
                    v => v.ExceptionHandlingModeRetryCountLabel.IsVisible,
                    static mode => mode == ExceptionHandlingMode.Retry)
                .DisposeWith(d);

            this
                .OneWayBind(
                    ViewModel,
                    vm => vm.ExceptionHandlingMode,
                    v => v.ExceptionHandlingModeRetryCountUpDown.IsVisible,
                    static mode => mode == ExceptionHandlingMode.Retry)
                .DisposeWith(d);

            // NumericUpDown works in nullable decimals: a cleared box converts to 0, and fractions
            // are rounded to the nearest even value, so 2.5 gives 2 and 3.5 gives 4.
            this
                .Bind(
                    ViewModel,
                    static vm => vm.RetryCount,
                    static v => v.ExceptionHandlingModeRetryCountUpDown.Value,
                    static retryCount => Convert.ToDecimal(retryCount),
                    value => Convert.ToInt32(value))
                .DisposeWith(d);

            // The name box is found again by name here rather than through the field; nothing
            // happens if it cannot be found.
            this.GetStepTitleFocusObservable()
                .Subscribe(_ => this.Find<TextBox>("StepNameTextBox")?.Focus())
                .DisposeWith(d);
        });
    }

    private void GoToKnowledgeButtonClicked(object sender, RoutedEventArgs e)
    {
        // Opens the knowledge-base page for the current step's activity; ViewModel is assumed to
        // be set.
        KnowledgeBaseManager.OpenActivityPageInBrowser(ViewModel!);
    }

    /// <summary>
    /// The jump target is stored as a string in the property value named Target (GoToBase.Target).
    /// </summary>
    private string GetStepGUID() => (string)ViewModel!.PropertyValues.FirstOrDefault(spv => spv.Property.Name == nameof(GoToBase.Target))!.Value;

    /// <summary>
    /// Listening in the tunnel phase on the window sees Escape before any child handles it, but
    /// only presses whose source is the window itself are passed on. This is called during
    /// activation, when the view is attached to a window.
    /// </summary>
    private IObservable<Unit> GetEscapeKeyObservable() => this.GetWindow()
        .GetObservable(InputElement.KeyDownEvent, RoutingStrategies.Tunnel)
        .Where(e => e.Source is Window && e.Key == Key.Escape)
        .Select(_ => Unit.Default);

    /// <summary>
    /// With loadXaml false the markup is not loaded, but the named controls are still looked up in
    /// the existing name scope.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        StepExpander = this.FindNameScope()?.Find<Avalonia.Controls.Expander>("StepExpander");
        StepTipTitle = this.FindNameScope()?.Find<Avalonia.Controls.TextBlock>("StepTipTitle");
        StepTipText = this.FindNameScope()?.Find<Avalonia.Controls.TextBlock>("StepTipText");
        GoToKnowledgeButton = this.FindNameScope()?.Find<Avalonia.Controls.Button>("GoToKnowledgeButton");
        StepOptionsListBox = this.FindNameScope()?.Find<Avalonia.Controls.ListBox>("StepOptionsListBox");
        StepNameLabel = this.FindNameScope()?.Find<Avalonia.Controls.TextBlock>("StepNameLabel");
        StepNameTextBox = this.FindNameScope()?.Find<Avalonia.Controls.TextBox>("StepNameTextBox");
        StepEnabledCheckBox = this.FindNameScope()?.Find<Avalonia.Controls.CheckBox>("StepEnabledCheckBox");
        StepEnabledLabel = this.FindNameScope()?.Find<Avalonia.Controls.TextBlock>("StepEnabledLabel");
        InPropertiesPanel = this.FindNameScope()?.Find<Avalonia.Controls.StackPanel>("InPropertiesPanel");
        InProperties = this.FindNameScope()?.Find<Avalonia.Controls.ItemsRepeater>("InProperties");
        stepSelectorPanel = this.FindNameScope()?.Find<Avalonia.Controls.StackPanel>("stepSelectorPanel");
        stepSelectorButton = this.FindNameScope()?.Find<Avalonia.Controls.Button>("stepSelectorButton");
        cancelStepSelectorButton = this.FindNameScope()?.Find<Avalonia.Controls.Button>("cancelStepSelectorButton");
        goToSelectedStepButton = this.FindNameScope()?.Find<Avalonia.Controls.Button>("goToSelectedStepButton");
        stepNotFoundLabel = this.FindNameScope()?.Find<Avalonia.Controls.Label>("stepNotFoundLabel");
        OutPropertiesPanel = this.FindNameScope()?.Find<Avalonia.Controls.StackPanel>("OutPropertiesPanel");
        OutProperties = this.FindNameScope()?.Find<Avalonia.Controls.ItemsRepeater>("OutProperties");
        openScriptButton = this.FindNameScope()?.Find<Avalonia.Controls.Button>("openScriptButton");
        ExceptionHandlingOptionsPanel = this.FindNameScope()?.Find<Avalonia.Controls.StackPanel>("ExceptionHandlingOptionsPanel");
        ExceptionHandlingModeComboBox = this.FindNameScope()?.Find<Avalonia.Controls.ComboBox>("ExceptionHandlingModeComboBox");
        ExceptionHandlingModeRetryCountLabel = this.FindNameScope()?.Find<Avalonia.Controls.TextBlock>("ExceptionHandlingModeRetryCountLabel");
        ExceptionHandlingModeRetryCountUpDown = this.FindNameScope()?.Find<Avalonia.Controls.NumericUpDown>("ExceptionHandlingModeRetryCountUpDown");
    }
}
