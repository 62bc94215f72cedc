/*
 * Draws a container step such as a loop, condition or switch as a droppable block with a header,
 * an expand toggle and a content area sized from its view model. A full sync copies sizes,
 * expansion, drag-over and child state into the control, and turns the step's activity type into
 * pseudo classes. After that, single property changes update only the matching state. The expand
 * toggle writes back the other way, setting IsExpanded on the view model while the node is active.
 * Templates style on the pseudo classes, so those classes must stay in step with the view model.
 */
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CodeContractor.ArgumentValidation;
using VALVINOR.Logic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Flowchart.Models;

namespace Studio.Controls;

[PseudoClasses(PcExpanded)]
[PseudoClasses(PcDragOverValid)]
[PseudoClasses(PcHasChilds)]
[PseudoClasses(PcActivityTypeLoop)]
[PseudoClasses(PcActivityTypeCondition)]
[PseudoClasses(PcActivityTypeIfTrue)]
[PseudoClasses(PcActivityTypeElseIf)]
[PseudoClasses(PcActivityTypeIfFalse)]
[PseudoClasses(PcActivityTypeSwitch)]
[PseudoClasses(PcActivityTypeCase)]
[PseudoClasses(PcActivityTypeDefaultCase)]
[TemplatePart(RootBorderPartName, typeof(Border))]
[TemplatePart(HeaderBorderPartName, typeof(Border))]
[TemplatePart(ExpandBtnPartName, typeof(ToggleButton))]
[TemplatePart(ContentHeaderBorderPartName, typeof(Border))]
public class ContainerNode : Node<ContainerNodeViewModel>
{
    private const string RootBorderPartName = "PART_RootBorder";
    private const string HeaderBorderPartName = "PART_HeaderBorder";
    private const string ExpandBtnPartName = "PART_ExpandButton";
    private const string ContentHeaderBorderPartName = "PART_ContentHeaderBorder";
    
    private const string PcExpanded = ":expanded";
    private const string PcDragOverValid = ":drag-over-valid";
    private const string PcHasChilds = ":has-childs";
    private const string PcActivityTypeLoop = ":activity-type-loop";
    private const string PcActivityTypeCondition = ":activity-type-condition";
    private const string PcActivityTypeIfTrue = ":activity-type-if-true";
    private const string PcActivityTypeElseIf = ":activity-type-else-if";
    private const string PcActivityTypeIfFalse = ":activity-type-if-false";
    private const string PcActivityTypeSwitch = ":activity-type-switch";
    private const string PcActivityTypeCase = ":activity-type-case";
    private const string PcActivityTypeDefaultCase = ":activity-type-default-case";

    private Border? _rootBorder;
    private Border? _headerBorder;
    private ToggleButton? _expandButton;
    private Border? _contentHeaderBorder;

    public ContainerNode()
    {
        // Marks the block as a drop target; the drag-over state itself comes from the view model.
        DragDrop.SetAllowDrop(this, true);
    }

    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);

        _rootBorder = e.NameScope.Find<Border>(RootBorderPartName);

        _headerBorder = e.NameScope.Find<Border>(HeaderBorderPartName);

        _expandButton = e.NameScope.Find<ToggleButton>(ExpandBtnPartName);

        _contentHeaderBorder = e.NameScope.Find<Border>(ContentHeaderBorderPartName);

        // The toggle starts checked, meaning expanded, until a view model sync sets the real
        // value.
        if (_expandButton is not null)
        {
            _expandButton.IsChecked = true;
        }

        // Tunnel routing lets HandlePreviewMouseDown see presses on the content header before its
        // child elements do. Events already marked handled are skipped.
        _contentHeaderBorder?.AddHandler(
            InputElement.PointerPressedEvent,
            HandlePreviewMouseDown,
            RoutingStrategies.Tunnel | RoutingStrategies.Direct,
            handledEventsToo: false);
    }

    private protected override void OnActivate(CompositeDisposable d)
    {
        base.OnActivate(d);

        // These handlers are subscribed on activate and removed in OnDeactivate, so toggle events
        // reach the view model only while the node is active.
        if (_expandButton is not null)
        {
            _expandButton.Checked += HandleExpandButtonChecked;
            _expandButton.Unchecked += HandleExpandButtonUnchecked;
        }
        
        // The header content uses the flowchart's shared container header template, but only when
        // both the presenter and the flowchart are available.
        if (_descriptionPresenter is not null && _flowchart is not null)
        {
            _descriptionPresenter.ContentTemplate = _flowchart.ContainerNodeHeaderTemplate;
        }
    }

    private protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (_expandButton is not null)
        {
            _expandButton.Checked -= HandleExpandButtonChecked;
            _expandButton.Unchecked -= HandleExpandButtonUnchecked;
        }
    }

    private protected override void ViewModelPropertyChanged(
        ContainerNodeViewModel viewModel,
        PropertyChangedEventArgs e)
    {
        base.ViewModelPropertyChanged(viewModel, e);

        // Expansion is applied only when the toggle exists. Setting IsChecked raises Checked or
        // Unchecked only on a real change, and the handler then writes back the value the view
        // model already holds.
        if (e.PropertyName == nameof(ContainerNodeViewModel.IsExpanded) && _expandButton is not null)
        {
            _expandButton.IsChecked = viewModel.IsExpanded;
            PseudoClasses.Set(PcExpanded, viewModel.IsExpanded);
        }
        if (e.PropertyName == nameof(ContainerNodeViewModel.IsDragOver))
        {
            IsDragOver = viewModel.IsDragOver;
        }
        if (e.PropertyName == nameof(ContainerNodeViewModel.HasChilds))
        {
            PseudoClasses.Set(PcHasChilds, viewModel.HasChilds);
        }
        if (e.PropertyName == nameof(ContainerNodeViewModel.IsDragOverValid))
        {
            PseudoClasses.Set(PcDragOverValid, viewModel.IsDragOverValid);
        }
    }

    private protected override void UpdateBounds(ContainerNodeViewModel viewModel, BoundsChangedEventArgs e)
    {
        base.UpdateBounds(viewModel, e);

        // Only size changes resize the root border; a move on its own leaves it untouched.
        if (e.IsSizeChanged && _rootBorder is not null)
        {
            _rootBorder.Width = viewModel.Width;
            _rootBorder.Height = viewModel.Height;
        }
    }

    private protected override void SyncPropertiesWithViewModel(ContainerNodeViewModel viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);

        // Before the template is applied there are no parts to update. After that, the template
        // must provide the content header, root border and expand button parts, because they are
        // dereferenced here without checks.
        if (!_isTemplateApplied)
        {
            return;
        }
        
        _contentHeaderBorder!.Height = viewModel.HeaderHeight;
        _rootBorder!.Width = viewModel.Width;
        _rootBorder.Height = viewModel.Height;

        _expandButton!.IsChecked = viewModel.IsExpanded;
        PseudoClasses.Set(PcExpanded, viewModel.IsExpanded);

        IsDragOver = viewModel.IsDragOver;
        PseudoClasses.Set(PcHasChilds, viewModel.HasChilds);
        PseudoClasses.Set(PcDragOverValid, viewModel.IsDragOverValid);
        // Activity-type classes are set only here, not in ViewModelPropertyChanged, so they
        // reflect the step as of the last full sync.
        UpdateStylePseudoClasses();
    }

    private void HandleExpandButtonChecked(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.IsExpanded = true;
    }

    private void HandleExpandButtonUnchecked(object? sender, RoutedEventArgs e)
    {
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.IsExpanded = false;
    }

    private void UpdateStylePseudoClasses()
    {
        // Loop is read from any step, while the other classes need an ExecutableStep. For any
        // other step, executableStep is null, every comparison is false and those classes are
        // cleared.
        var step = ViewModel?.Step;
        var executableStep = step as ExecutableStep;

        PseudoClasses.Set(PcActivityTypeLoop, step is not null && step.IsLoop);
        // Each class matches the exact activity type, so a subclass of If would not set
        // :activity-type-condition. Example: a step whose ActivityType is Switch sets
        // :activity-type-switch and clears the other type classes except loop, which follows
        // IsLoop independently.
        PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.If));
        PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.IfTrue));
        PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.ElseIf));
        PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.IfFalse));
        PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.Switch));
        PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(VALVINOR.Core.Base.Case));
        PseudoClasses.Set(PcActivityTypeDefaultCase,
            executableStep?.ActivityType == typeof(VALVINOR.Core.Base.DefaultCase));
    }
}
