/*
 * Code-behind for the XPath property editor panel: it binds the view model's XPath text, node
 * list, attribute grid, element commands and interactions to named controls, and reacts to command
 * state by hiding, showing or dimming the host window. Every binding and subscription is created
 * inside WhenActivated and added to one CompositeDisposable, so deactivation removes them all
 * together. Selection in the node list is copied into the view model's SelectedNodes, which in
 * turn drives the attribute grid's items and enabled state. Interaction handlers open dialogs,
 * minimize the window, highlight elements or hide the window hierarchy, then set the interaction
 * output.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using VALVINOR.XPath;
using VALVINOR.XPath.Errors;
using CodeContractor.FeatureManagement;
using DynamicData;
using DynamicData.Binding;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.Extensions;
using Studio.Localization;
using Studio.Reactive;
using Studio.Settings;
using Studio.ViewModels.Editors;
using Studio.ViewModels.ProjectScreen.Panels;
using VisualProvider;
using EVVIVIO.FeatureFlags;
using Avalonia.Input;

namespace Studio.Views.ProjectScreen.Panels;

public partial class XPathPropertyEditorView : ReactiveUserControl<XPathPropertyEditorViewModel>
{
    /// <summary>
    /// True only when the toggle is definitely checked; an unchecked or indeterminate (null) state
    /// counts as not hiding.
    /// </summary>
    internal bool ShouldHideWindow => hideWindowToggleButton.IsChecked is true;

    public XPathPropertyEditorView()
    {
        InitializeComponent();
        // Setup order matters only where a binding reads a control already configured above, such
        // as the toggle's initial value from settings before its tooltip and icon subscriptions
        // start.
        this.WhenActivated(
            d =>
            {
                // Параметры view model - доступные атрибуты
                this.OneWayBind(ViewModel, vm => vm.XPathSettings.XPath, v => v.resultXPathTextBox.Text)
                    .DisposeWith(d);
                // The tree checkbox can only be ticked when a visual tree is available, while the
                // two-way binding below keeps its checked state and the tree grid's visibility in
                // step.
                this.OneWayBind(ViewModel, vm => vm.IsVisualTreeAvailable, v => v.ShowUITreeCheckBox.IsEnabled)
                    .DisposeWith(d);
                this.Bind(ViewModel, vm => vm.IsVisualTreeVisible, v => v.ShowUITreeCheckBox.IsChecked)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsVisualTreeVisible, v => v.gridTree.IsVisible)
                    .DisposeWith(d);

                // Параметры view model - кнопки
                this.BindCommand(ViewModel, vm => vm.ChooseElement, v => v.chooseElementButton)
                    .DisposeWith(d);
                // The view model asks the view to pick an element on screen; the handler below
                // minimizes the window during the pick.
                this.BindInteraction(ViewModel, vm => vm.SelectVisualElement, SelectVisualElementHandler)
                    .DisposeWith(d);

                // The handler returns an IDisposable that the view model holds while the window
                // hierarchy is hidden.
                this.BindInteraction(ViewModel, vm => vm.HideWindowInteraction, HideWindowHandler)
                    .DisposeWith(d);

                // Failures of ChooseElement are moved to the UI thread and shown as an error box
                // with the exception message inserted into the localized text; the box is not
                // awaited.
                this.WhenAnyObservable(v => v.ViewModel!.ChooseElement.ThrownExceptions)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(exception =>
                    {
                        MessageBoxes.ShowErrorAsync(
                            this.GetWindow(),
                            string.Format(
                                Messages.MessageBox_ChooseElementException_ErrorText, exception.Message
                            ),
                            Messages.MessageBox_ChooseElementException_Title);
                    })
                    .DisposeWith(d);

                // RepairElement failures are reported the same way as ChooseElement failures, with
                // their own message and title.
                this.BindCommand(ViewModel, vm => vm.RepairElement, v => v.repairElementButton)
                    .DisposeWith(d);
                this.WhenAnyObservable(v => v.ViewModel.RepairElement.ThrownExceptions)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(exception =>
                    {
                        MessageBoxes.ShowErrorAsync(
                            this.GetWindow(),
                            string.Format(
                                Messages.MessageBox_RepairElementException_ErrorText,
                                exception.Message
                            ),
                            Messages.MessageBox_RepairElementException_Title);
                    })
                    .DisposeWith(d);

                // CheckElements failures are reported the same way, with the XPath editor's
                // check-specific texts.
                this.BindCommand(ViewModel, vm => vm.CheckElements, v => v.checkElementButton)
                    .DisposeWith(d);
                this.WhenAnyObservable(v => v.ViewModel.CheckElements.ThrownExceptions)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(exception =>
                    {
                        MessageBoxes.ShowErrorAsync(
                            this.GetWindow(),
                            string.Format(
                                Messages.MessageBox_XPathEditor_CheckElementsException_ErrorText,
                                exception.Message
                            ),
                            Messages.MessageBox_XPathEditor_CheckElementsException_Title);
                    })
                    .DisposeWith(d);

                // Highlighting runs on the task pool so that it does not block the UI thread.
                this.BindInteraction(ViewModel, vm => vm.HighlightElements, HighlightElementsHandler)
                    .DisposeWith(d);

                this.BindInteraction(ViewModel, vm => vm.ShowAnalyzeError, ShowAnalyzeErrorHandler)
                    .DisposeWith(d);

                // Opens the argument editor as a modal dialog; the dialog's nullable result
                // becomes the interaction output.
                this.BindInteraction(
                        ViewModel,
                        vm => vm.ShowExpressionArgumentsEditor,
                        ShowExpressionArgumentsEditorHandler)
                    .DisposeWith(d);

                // Параметры приложения
                hideWindowToggleButton.IsChecked = ApplicationSettings.Default.HideWindowWhenXPathCheckIsActive;

                // The tooltip wording follows the toggle: checked picks the "hiding" text,
                // unchecked or null picks the other one.
                this.WhenAnyValue(v => v.hideWindowToggleButton.IsChecked)
                    .Select(
                        isChecked => isChecked is true
                            ? UIElements.PropertyEditor_ToggleWindowHiding_Checked
                            : UIElements.PropertyEditor_ToggleWindowHiding_NotChecked)
                    .Subscribe(text => ToolTip.SetTip(hideWindowToggleButton, text))
                    .DisposeWith(d);

                // Only one icon class is set per state; a null IsChecked clears both eyeClose and
                // eyeOpen.
                this.WhenAnyValue(v => v.hideWindowToggleButton.IsChecked)
                    .Subscribe(isChecked =>
                    {
                        hideWindowIconPath.Classes.Set("eyeClose", isChecked is true);
                        hideWindowIconPath.Classes.Set("eyeOpen", isChecked is false);
                    })
                    .DisposeWith(d);

                // A null count means no check result is known, so the status label is hidden until
                // a count arrives.
                this.WhenAnyObservable(v => v.ViewModel!.CheckedElementsCount)
                    .Select(count => count.HasValue)
                    .BindTo(this, v => v.visualElementsStatusLabel.IsVisible)
                    .DisposeWith(d);

                // Null counts are filtered out so the text keeps its last value; for example a
                // count of 3 yields the found label followed by "3", while 0 yields the not-found
                // label.
                this.WhenAnyObservable(v => v.ViewModel!.CheckedElementsCount)
                    .Where(count => count.HasValue)
                    .Select(
                        count => count is { Value: > 0 }
                            ? UIElements.PropertyEditor_FoundedElements_Label + count
                            : UIElements.PropertyEditor_ElementsNotFound_Label)
                    .BindTo(this, v => v.visualElementsStatusLabel.Text)
                    .DisposeWith(d);

                // Скриншот элемента
                this.BindCommand(ViewModel, vm => vm.TakeElementScreenShot, v => v.takeElementScreenShotButton)
                    .DisposeWith(d);

                // The image is shown only when the settings hold screenshot data, so a null value
                // hides it.
                this.OneWayBind(ViewModel,
                            vm => vm.XPathSettings.ScreenShotBase64,
                            v => v.elementImage.IsVisible,
                            base64 => base64 != null)
                        .DisposeWith(d);

                // Скрываем окно при снятии скриншота
                this.WhenAnyObservable(v => v.ViewModel!.TakeElementScreenShot.IsExecuting)
                    .Skip(1)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Where(isExecuting => isExecuting)
                    .Subscribe(_ => this.GetWindow().Hide())
                    .DisposeWith(d);

                // IsExecuting emits its current value on subscription, so Skip(1) avoids reacting
                // to that initial false; afterwards hiding happens when the screenshot starts and
                // showing when it ends.
                this.WhenAnyObservable(v => v.ViewModel!.TakeElementScreenShot.IsExecuting)
                    .Skip(1)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Where(isExecuting => !isExecuting)
                    .Subscribe(_ => this.GetWindow().Show())
                    .DisposeWith(d);

                // Скрываем окно при нажатии на кнопку проверки элементов
                this.WhenAnyObservable(v => v.ViewModel!.CheckElements.IsExecuting)
                    .Do(SetBusyOpacity)
                    .Branch(
                        isExecuting => isExecuting && ShouldHideWindow,
                        _ => GetXPathCheckProgressObservable(),
                        _ => Observable.Never<Unit>())
                    .Subscribe()
                    .DisposeWith(d);

                // The list shows the settings' node collection; what the user selects there is
                // mirrored into SelectedNodes just below.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.XPathSettings.Nodes,
                        v => v.xPathNodesListView.ItemsSource)
                    .DisposeWith(d);

                // При изменении выделения в списке синхронизируем выбранные узлы
                this.WhenAnyValue(v => v.ViewModel)
                    .CombineLatest(
                        this.xPathNodesListView.GetObservable(
                            SelectingItemsControl.SelectionChangedEvent),
                        ValueTuple.Create)
                    .Subscribe(tuple =>
                    {
                        (var viewModel, var selection) = tuple;

                        // CombineLatest emits only after both the view model and a selection event
                        // exist; a null view model ignores the event.
                        if (viewModel is null)
                        {
                            return;
                        }

                        // Only the change delta is applied: added items are appended and removed
                        // items removed, so SelectedNodes mirrors the list without being rebuilt.
                        if (selection.AddedItems is not null)
                        {
                            foreach (XPathNode node in selection.AddedItems)
                            {
                                viewModel.SelectedNodes.Add(node);
                            }
                        }

                        if (selection.RemovedItems is not null)
                        {
                            foreach (XPathNode node in selection.RemovedItems)
                            {
                                viewModel.SelectedNodes.Remove(node);
                            }
                        }
                    })
                    .DisposeWith(d);

                // Параметры view model - элементов управления
                this.BindCommand(ViewModel, vm => vm.AddNode, v => v.addNodeButton)
                    .DisposeWith(d);

                // Remove, move up and move down operate on the view model's current selection;
                // their enabled state comes from the commands' own CanExecute.
                this.BindCommand(ViewModel, vm => vm.RemoveNode, v => v.removeNodeButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.MoveUp, v => v.moveUpButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.MoveDown, v => v.moveDownButton)
                    .DisposeWith(d);

                // Delete in the node list runs RemoveNode; marking the event handled stops it from
                // reaching parent controls, and InvokeCommand runs the command only when it can
                // execute.
                this.xPathNodesListView.GetObservable(
                        InputElement.KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                    .Where(e => e.Key == Key.Delete)
                    .Do(e => e.Handled = true)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel!.RemoveNode)
                    .DisposeWith(d);
                
                //  Контекстное меню ListBox
                this.BindCommand(ViewModel,
                        x => x.SwitchEnableXPathNote,
                        x => x.contextMenuListView)
                    .DisposeWith(d);

                // Список атрибутов узла элемента XPath
                this.WhenAnyValue(v => v.ViewModel!.SelectedNodes)
                    .WhereNotNull()
                    .Select(nodes => nodes.ToObservableChangeSet())
                    .Switch()
                    .AutoRefresh(node => node.Attributes)
                    .ToCollection()
                    .Select(
                        nodes => nodes.Count == 1
                            ? nodes.First().Attributes
                            : null)
                    .BindTo(this, v => v.xPathNodeAttributesDataGrid.ItemsSource)
                    .DisposeWith(d);

                // The selected grid row is kept in SelectedAttribute, which RemoveAttribute can
                // act upon.
                this.Bind(ViewModel, vm => vm.SelectedAttribute, v => v.xPathNodeAttributesDataGrid.SelectedItem)
                    .DisposeWith(d);

                // Exactly one of the two grid-enabling variants is wired, depending on the
                // OperatorRecovery feature flag.
                if (RpaFeatureManager.Default.IsEnabled(Features.OperatorRecovery))
                {
                    // With the flag on, the grid keeps following the single selected node's
                    // IsEnabled as it changes.
                    BindAttributesDataGridWithSubscribeIsEnableParenNode(d);
                }
                else
                {
                    // With the flag off, IsEnabled is read only when the selection changes.
                    BindAttributesDataGrid(d);
                }
                
                // New attributes are added through the view model; the grid shows them only while
                // one node is selected.
                this.BindCommand(ViewModel, vm => vm.AddAttribute, v => v.addAttributeButton)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.RemoveAttribute, v => v.removeAttributeButton)
                    .DisposeWith(d);

                // Only Delete pressed with a grid cell as the source removes the attribute; key
                // presses from other sources, such as an editor inside a cell, are left to them.
                this.xPathNodeAttributesDataGrid.GetObservable(
                        InputElement.KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
                    .Where(e => e.Key == Key.Delete && e.Source is DataGridCell)
                    .Do(e => e.Handled = true)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel!.RemoveAttribute)
                    .DisposeWith(d);

                // -- Страница с деревом VisualTreeElements -- //
                this.WhenAnyValue(v => v.ViewModel!.VisualElementTreeBrowser)
                    .Replay(1)
                    .RefCount();

                // Answers the view model's request to confirm a mode switch with a Yes/No box.
                this.BindInteraction(ViewModel,
                        vm => vm.ConfirmSwitchEditor,
                        ConfirmSwitchEditor)
                    .DisposeWith(d);

                // The colour hint panel is shown only together with the visual tree.
                this.OneWayBind(ViewModel, vm => vm.IsVisualTreeVisible, v => v.visualTreeElementColorHintPanel.IsVisible)
                    .DisposeWith(d);

                // Перемещение блоков при переключении ShowUITreeCheckBox
                this.WhenAnyValue(v => v.ViewModel!.IsVisualTreeVisible)
                    .Subscribe(isVisible =>
                    {
                        // With the tree visible, the elements and attributes blocks stack in
                        // column 4, rows 3 and 5, leaving room for the tree.
                        if (isVisible)
                        {
                            Grid.SetRow(elementsGrid, 3);
                            Grid.SetColumn(elementsGrid, 4);
                            Grid.SetRowSpan(elementsGrid, 1);

                            Grid.SetRow(attributesGrid, 5);
                            Grid.SetRowSpan(attributesGrid, 1);
                            Grid.SetColumn(attributesGrid, 4);

                            elementsGrid.Margin = new Avalonia.Thickness(0, 4, 4, 0);
                            attributesGrid.Margin = new Avalonia.Thickness(0, 0, 4, 4);
                        }
                        else
                        {
                            // With the tree hidden, both blocks span rows 3 to 5 side by side,
                            // elements in column 2 and attributes in column 4.
                            Grid.SetRow(elementsGrid, 3);
                            Grid.SetColumn(elementsGrid, 2);
                            Grid.SetRowSpan(elementsGrid, 3);

                            Grid.SetRow(attributesGrid, 3);
                            Grid.SetRowSpan(attributesGrid, 3);
                            Grid.SetColumn(attributesGrid, 4);

                            // Margins are swapped so the outer edges keep a 4-unit gap in each
                            // layout.
                            elementsGrid.Margin = new Avalonia.Thickness(4, 4, 0, 4);
                            attributesGrid.Margin = new Avalonia.Thickness(0, 4, 4, 4);
                        }
                    })
                    .DisposeWith(d);
            });
    }

    /// <summary>
    /// Each element's screen rectangle is read through the DPI-aware interface first, then the
    /// plain one, else null; every element is then highlighted for the given time, e.g. 1500 ms
    /// gives a 1.5-second highlight.
    /// </summary>
    private IObservable<Unit> HighlightElementsHandler(
        IInteractionContext<XPathPropertyEditorViewModel.HighlightOptions, Unit> context)
    {
        return Observable.Start(() =>
        {
            foreach (var element in context.Input.Elements)
            {
                var rect = element is IDpiAwareVisualElementBounds dpiAware
                    ? dpiAware.GetDpiAwareRectangle()
                    : element is IVisualElementBounds bounds
                        ? bounds.GetRectangle()
                        : null as System.Drawing.Rectangle?;

                if (rect is null || rect == System.Drawing.Rectangle.Empty)
                {
                    element.Highlight(
                        TimeSpan.FromMilliseconds(
                            context.Input.HighlightDurationMilliseconds));
                    continue;
                }

                element.Highlight(
                    TimeSpan.FromMilliseconds(
                        context.Input.HighlightDurationMilliseconds));
            }

            // The output is set only after every element has been handled, so the caller waits for
            // the whole loop.
            context.SetOutput(Unit.Default);
        }, RxApp.TaskpoolScheduler);
    }

    /// <summary>
    /// The dialog is built and shown on the UI thread; the nullable bool from ShowDialog is passed
    /// back, and the stream's element is replaced by a completed task.
    /// </summary>
    private IObservable<Task> ShowExpressionArgumentsEditorHandler(
        IInteractionContext<ExpressionArgumentsEditorViewModel, bool?> context)
    {
        return Observable.StartAsync(async () =>
        {
            // The window is centred on this view's window, which is passed as the dialog owner
            // below.
            var window = new Window
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            window.Content = new ExpressionArgumentsEditorView
            {
                ViewModel = context.Input,
            };

            window.ShowInTaskbar = false;
            window.Width = 800d;
            window.Height = 500d;

            var result = await window.ShowDialog<bool?>(this.GetWindow());
            context.SetOutput(result);
        }, RxApp.MainThreadScheduler).Select(_ => Task.CompletedTask);
    }

    /// <summary>
    /// The editor window is minimized while the provider waits for the user to pick an element, so
    /// it does not cover the target.
    /// </summary>
    private IObservable<Unit> SelectVisualElementHandler(
        IInteractionContext<VisualSelectorParams, VisualElementData> context)
    {
        return Observable.StartAsync(async () =>
        {
            var window = this.GetWindow();
            var windowLastState = window.WindowState;
            window.WindowState = WindowState.Minimized;

            VisualElementData element;
            try
            {
                var provider = context.Input.Provider;
                // Selection is re-enabled on the provider before the pick begins.
                provider.IgnoreSelection = false;

                element = await provider.SelectElementAsync();
            }
            finally
            {
                // The earlier window state is restored even when selection throws, in which case
                // no output is set and the error flows to the subscriber.
                window.WindowState = windowLastState;
            }

            context.SetOutput(element);
        }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Shows a generic attribute-errors box titled with the check button's caption and sets the
    /// output at once, without waiting for the box to close.
    /// </summary>
    private IObservable<Unit> ShowAnalyzeErrorHandler(
        IInteractionContext<ReadOnlyCollection<XPathAttributeError>, Unit> context)
    {
        return Observable.Start(() =>
        {
            MessageBoxes.ShowErrorAsync(
                this.GetWindow(),
                Messages.MessageBox_XPathEditor_AttributesErrors,
                UIElements.PropertyEditor_CheckXPATH_Button);
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Yes maps to true; No or closing the box maps to false, and that value is both the output and
    /// the stream's element.
    /// </summary>
    private IObservable<bool> ConfirmSwitchEditor(IInteractionContext<Unit, bool> context)
    {
        return Observable.FromAsync(
                () => MessageBoxes.ShowAsync(
                    this.GetWindow(),
                    Messages.MessageBox_XPathEditor_ChangeMode_Message,
                    Messages.MessageBox_XPathEditor_ChangeMode_Caption,
                    ButtonEnum.YesNo))
            .Select(result => result == ButtonResult.Yes)
            .Do(context.SetOutput)
            .SubscribeOn(RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Half opacity marks the panel as busy while a check runs; false restores full opacity.
    /// </summary>
    private void SetBusyOpacity(bool enable)
    {
        Opacity = enable ? 0.5 : 1.0;
    }

    /// <summary>
    /// The window hierarchy is hidden when this observable is subscribed; the disposable returned
    /// by HideHierarchy is disposed when the subscription ends.
    /// </summary>
    private IObservable<Unit> GetXPathCheckProgressObservable()
    {
        return Observable.Create<Unit>(
            _ => this.GetWindow().HideHierarchy());
    }

    /// <summary>
    /// Any selection other than exactly one node disables the grid; for one node, Switch moves to
    /// that node's IsEnabled stream so later changes reach the grid.
    /// </summary>
    [Feature(Features.OperatorRecovery, true)]
    private void BindAttributesDataGridWithSubscribeIsEnableParenNode(CompositeDisposable d)
    {
        this.WhenAnyValue(v => v.ViewModel!.SelectedNodes)
            .WhereNotNull()
            .Select(nodes => nodes.ToObservableChangeSet())
            .Switch()
            .ToCollection()
            .Select(
                nodes =>
                {
                    if (nodes.Count != 1)
                    {
                        return Observable.Return(false);
                    }

                    return nodes.First().WhenAnyValue(x => x.IsEnabled);
                })
            .Switch()
            .BindTo(this.xPathNodeAttributesDataGrid, x => x.IsEnabled)
            .DisposeWith(d);
    }

    /// <summary>
    /// Takes IsEnabled of the single selected node at the moment the selection changes, and false
    /// for zero or several nodes.
    /// </summary>
    [Feature(Features.OperatorRecovery, false)]
    private void BindAttributesDataGrid(CompositeDisposable d)
    {
        this.WhenAnyValue(v => v.ViewModel!.SelectedNodes)
            .WhereNotNull()
            .Select(nodes => nodes.ToObservableChangeSet())
            .Switch()
            .ToCollection()
            .Select(
                nodes =>
                {
                    if (nodes.Count == 1)
                    {
                        return nodes.First().IsEnabled;
                    }

                    return false;
                })
            .BindTo(this, v => v.xPathNodeAttributesDataGrid.IsEnabled)
            .DisposeWith(d);
    }

    /// <summary>
    /// Returns an IDisposable on the UI thread: an empty one when the feature is off, so disposing
    /// it does nothing, otherwise the one from hiding the window hierarchy.
    /// </summary>
    private IObservable<Unit> HideWindowHandler(
        IInteractionContext<Unit, IDisposable> context)
    {
        return Observable.Start(
            () =>
            {
                var disposable = Disposable.Empty;

                // Проверка доступного функционала КЛ
                if (!RpaFeatureManager.IsEnabled(Features.HideWindowOnXPathCheck))
                {
                    context.SetOutput(disposable);
                    return;
                }

                disposable = this.GetWindow().HideHierarchy();
                context.SetOutput(disposable);
            },
            RxApp.MainThreadScheduler);
    }
}
