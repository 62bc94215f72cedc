/*
 * Picks and feeds the editor for one step property. On activation, one throttled pipeline maps the
 * property value, its value and its data type to a view contract name, and the view host uses that
 * name to select the editor view. Two bindings set the name label and its tooltip. A second
 * throttled pipeline builds the editor view model; it runs only when the control sits inside a
 * StepPropertiesPanelView. Both pipelines switch back to the main thread before binding.
 */
using System;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using VALVINOR.Logic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using VALVINOR.Enums;
using Studio.ViewModels.ProjectScreen.Panels;
using System.Reactive.Subjects;
using Activities.BaseCollections.DataTable.Logic;
using Activities.ML.Models;
using Activities.Strings.Classification;
using Avalonia.Controls;
using VALVINOR.Collections;
using VALVINOR.Core;
using BR.Master.FormModels;
using ObsaNex.Extensions;
using ReactiveUI;
using Splat;
using Studio.ViewModels.ProjectScreen;
using Studio.Project;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("StepPropertyView")]
public partial class StepPropertyView : ReactiveUserControl<StepPropertyValue>
{
    /// <summary>
    /// Resolved from the Splat locator once, when the type is first used, and passed to every
    /// editor view model this view builds.
    /// </summary>
    private static readonly IStudioPlatformOptions _platformOptions = Locator.Current.GetRequiredService<IStudioPlatformOptions>();

    /// <summary>
    /// Property types that are edited through a button rather than inline. They are matched by
    /// exact type equality below, so subclasses of these types fall through to the later checks.
    /// </summary>
    private static readonly Type[] _buttonEditorTypes =
    {
        typeof(ExpressionArguments),
        typeof(Classifier),
        typeof(TeachMLInputModel),
        typeof(FormFieldModel),
        typeof(DictionarySettings),
        typeof(DataTableSettings),
        typeof(FilteringSettings)
    };

    public StepPropertyView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // Runs again when the view model is swapped or its value or data type changes. Because
            // of the throttle, only the last change within 100 ms sets the contract, so three
            // quick edits lead to one lookup.
            this
                .WhenAnyValue(
                    v => v.ViewModel,
                    v => v.ViewModel.Value,
                    v => v.ViewModel.DataType)
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.TaskpoolScheduler)
                .Select((tuple) => {
                    var (propertyValue, value, dataType) = tuple;
                    var property = propertyValue?.Property;
                    
                    #region Old switch logic
                    // Properties that are not inputs, and a null view model, skip every check and
                    // get the default contract.
                    if (property is { IsIn: true })  // Only IN
                    {
                        var type = property.Type;

                        #region Blocked conditions
                            
                        // Blocking takes priority over every type-based choice. A variable
                        // binding, a code editor with a value, or a date chooser holding a
                        // non-default DateTime all get the blocked view, even when the type is an
                        // enum.
                        if (dataType == StepPropertyValueDataType.Variable
                            || (property.IsCodeEditor && value != null)
                            || (property.IsDateTimeChooser && value is DateTime dateTime && dateTime != default(DateTime)))
                        {
                            return "BlockedStepPropertyView";
                        }

                        #endregion Blocked conditions

                        if (type == typeof(HotkeyArguments))
                        {
                            return "ButtonActionStepPropertyView";
                        }

                        if (property.IsMultipleEnumOptionsPicker)
                        {
                            return "MultipleEnumStepPropertyView";
                        }
                            
                        if (type.IsEnum)
                        {
                            return "EnumStepPropertyView";
                        }

                        foreach (var buttonEditorType in _buttonEditorTypes)
                        {
                            if (buttonEditorType == type)
                            {
                                return "ButtonStepPropertyView";
                            }
                        }

                        // The picture view needs a value that is present and non-empty; an empty
                        // image chooser falls through to the default editor.
                        if (property.IsImageChooser && type == typeof(Images.Core.Picture) && !propertyValue!.IsEmpty && value != null)
                        {
                            return "PictureStepPropertyView";
                        }
                    }
                    #endregion Old switch logic
                    return "DefaultStepPropertyView";
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.PropertyValueViewHost.ViewContract)
                .DisposeWith(d);
            
            // Required properties get a trailing asterisk, so Name with IsRequired true is shown
            // as Name*.
            this.WhenAnyValue(v => v.ViewModel.Property.ScreenName, v => v.ViewModel.Property.IsRequired, (name, isRequired) => isRequired ? name + "*" : name)
                .BindTo(this, v => v.PropertyNameTextBlock.Text)
                .DisposeWith(d);
                
            
            this.WhenAnyValue(v => v.ViewModel.Property.Description)
                .Subscribe(description => { ToolTip.SetTip(PropertyNameTextBlock, description); })
                .DisposeWith(d);
            
            // We need a delay, because when a step is fresh copied from the Toolbox, its values are initialized after the step is assigned to Step property
            // Also, we want to debounce while the user is scrolling the properties for editors initialization performance 
            
            var panel = this.FindAncestorOfType<StepPropertiesPanelView>();
            // Without an enclosing panel there is no step, document or context, so this view never
            // binds an editor view model.
            if (panel is null)
            {
                return;
            }
            
            // CombineLatest emits nothing until all four sources have produced a value. After
            // that, a change in any of them builds a new editor view model.
            Observable.CombineLatest
                (
                    this.WhenAnyValue(v => v.ViewModel),
                    panel.WhenAnyValue(p => p.ViewModel.Step),
                    panel.WhenAnyValue(p => p.ViewModel.ScriptDocument),
                    panel.WhenAnyValue(p => p.ViewModel.ScriptContext),
                    (t1, t2, t3, t4) => (t1, t2, t3, t4)
                )
                .Throttle(TimeSpan.FromMilliseconds(100), RxApp.TaskpoolScheduler)
                .Select(tuple =>
                {
                    var (stepPropertyValue, step, doc, context) = tuple;
                    if (stepPropertyValue == null)
                    {
                        // A null property value binds a null editor view model to the host.
                        return null;
                    }

                    var ignoreProperties = false;
                
                    return new StepPropertyValueEditorViewModel(
                        stepPropertyValue, 
                        step, 
                        doc,
                        context,
                        ignoreProperties,
                        _platformOptions);
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.PropertyValueViewHost.ViewModel)
                .DisposeWith(d);
        });
    }
}
