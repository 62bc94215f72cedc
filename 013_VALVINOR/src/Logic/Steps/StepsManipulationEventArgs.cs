/*
 * Event argument types for edits to the step tree. Each type reports its ManipulationType and the
 * affected steps as an array. Most also carry the old and new values: option index, property
 * value, expression and XPath settings, a named setting, flowchart position or size, or drag data.
 * ComplexStepManipulationEventArgs groups several of these into one. IsGlobalEvent is settable on
 * all of them.
 */
using System.Collections.Generic;
using System.Linq;
using VALVINOR.Logic.Steps.Events;
using System.Numerics;

namespace VALVINOR.Logic.Steps
{
    public abstract class StepManipulationEventArgs : System.EventArgs
    {
        public abstract StepManipulationType ManipulationType { get; }
        public abstract AbstractStep[] Steps { get; }
        /// <summary>
        /// Filled from the globalEvent or withEvent argument of the steps' SetSettingValue.
        /// </summary>
        public bool IsGlobalEvent { get; set; }
    }

    public class ComplexStepManipulationEventArgs : StepManipulationEventArgs
    {
        private readonly AbstractStep[] _steps;

        /// <summary>
        /// The steps are flattened once at construction. For example, inner args with one and two
        /// steps give a Steps array of three. The sequence itself is stored as given.
        /// </summary>
        public ComplexStepManipulationEventArgs(IEnumerable<StepManipulationEventArgs> simpleStepManipulationEventArgs)
        {
            _steps = simpleStepManipulationEventArgs.SelectMany(x => x.Steps).ToArray();
            SimpleStepManipulationEventArgs = simpleStepManipulationEventArgs;
        }

        public override StepManipulationType ManipulationType => StepManipulationType.Complex;

        public override AbstractStep[] Steps => _steps;

        public IEnumerable<StepManipulationEventArgs> SimpleStepManipulationEventArgs { get; }

    }

    public class AddStepsEventArgs : StepManipulationEventArgs
    {
        public override StepManipulationType ManipulationType => StepManipulationType.Add;

        /// <summary>
        /// Builds a new array from ManipulatedSteps on every read, so it follows later changes to
        /// that list.
        /// </summary>
        public override AbstractStep[] Steps => ManipulatedSteps.Select(item => item.Step).ToArray();

        public List<ManipulatedStep> ManipulatedSteps { get; set; }
    }

    public class DeleteStepsEventArgs : StepManipulationEventArgs
    {
        public override StepManipulationType ManipulationType => StepManipulationType.Delete;

        /// <summary>
        /// Same as the add case, but read from DeletededSteps.
        /// </summary>
        public override AbstractStep[] Steps => DeletededSteps.Select(item => item.Step).ToArray();

        public List<ManipulatedStep> DeletededSteps { get; set; }
    }

    public class OptionChangeEventArgs : StepManipulationEventArgs

    {
        public override StepManipulationType ManipulationType => StepManipulationType.OptionChanged;

        /// <summary>
        /// A new single-element array is built on each read.
        /// </summary>
        public override AbstractStep[] Steps => new[] { Step };

        public AbstractStep Step { get; internal set; }

        /// <summary>
        /// The old option is nullable while the new one is not, so a change can be reported without
        /// a previous option.
        /// </summary>
        public int? OldOptionValue { get; internal set; }

        public int NewOptionValue { get; internal set; }
    }

    public class PropertyValueChangeEventArgs : StepManipulationEventArgs
    {

        public override StepManipulationType ManipulationType => StepManipulationType.PropertyValueChanged;
        public override AbstractStep[] Steps => new[] { Step };


        /// <summary>
        /// Value, expression and XPath settings are each kept as an old and new pair, so any one of
        /// the three can be shown as changed.
        /// </summary>
        public StepPropertyValue StepPropertyValue { get; set; }

        public AbstractStep Step { get; set; }

        public object? OldValue { get; set; }
        public string? OldExpression { get; set; }
        public XPath.XPathSettings? OldXPathSettings { get; set; }


        public object? NewValue { get; set; }
        public string? NewExpression { get; set; }
        public XPath.XPathSettings? NewXPathSettings { get; set; }
    }

    public class SettingPropertyChangeEventArgs : StepManipulationEventArgs
    {
        public override StepManipulationType ManipulationType => StepManipulationType.SettingPropertyChanged;
        public override AbstractStep[] Steps => new[] { Step };

        /// <summary>
        /// Setters are internal, so outside code can read these args but not change them.
        /// </summary>
        public AbstractStep Step { get; internal set; }

        public string SettingName { get; internal set; }

        public object? OldSettingValue { get; internal set; }

        public object? NewSettingValue { get; internal set; }
    }

    public class FlowchartStepPositionChangedEventArgs : StepManipulationEventArgs
    {
        private readonly AbstractStep _involvedStep;

        /// <summary>
        /// Either position may be null.
        /// </summary>
        public FlowchartStepPositionChangedEventArgs(AbstractStep changedStep, Vector2? oldPosition, Vector2? newPosition)
        {
            _involvedStep = changedStep;
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }

        public override StepManipulationType ManipulationType => StepManipulationType.FlowchartStepPositionChanged;
        public override AbstractStep[] Steps => new[] { _involvedStep };
        public AbstractStep InvolvedStep => _involvedStep;
        public Vector2? OldPosition { get; private set; }
        public Vector2? NewPosition { get; private set; }
    }

    public class FlowchartStepSizeChangedEventArgs : StepManipulationEventArgs
    {
        private readonly AbstractStep _involvedStep;

        /// <summary>
        /// Any of the four sizes may be null; width and height are stored separately.
        /// </summary>
        public FlowchartStepSizeChangedEventArgs(AbstractStep changedStep, float? oldWidth, float? oldHeight, float? newWidth, float? newHeight)
        {
            _involvedStep = changedStep;
            OldWidth = oldWidth;
            OldHeight = oldHeight;
            NewWidth = newWidth;
            NewHeight = newHeight;
        }

        public override StepManipulationType ManipulationType => StepManipulationType.FlowchartStepSizeChanged;

        public override AbstractStep[] Steps => new[] { _involvedStep };
        public AbstractStep InvolvedStep => _involvedStep;
        public float? OldWidth { get; private set; }
        public float? OldHeight { get; private set; }
        public float? NewWidth { get; private set; }
        public float? NewHeight { get; private set; }
    }

    public class FlowchartStepsDragEventArgs : StepManipulationEventArgs
    {
        private readonly AbstractStep[] _steps;

        public FlowchartStepsDragEventArgs(IEnumerable<FlowchartStepDragData> stepsDragData)
        {
            // The affected steps are taken from the drag entries once, when the object is built.
            _steps = stepsDragData.Select(x => x.Step).ToArray();
            StepsDragData = stepsDragData;
        }

        public override StepManipulationType ManipulationType => StepManipulationType.FlowchartStepsDragged;
        public override AbstractStep[] Steps => _steps;
        public IEnumerable<FlowchartStepDragData> StepsDragData { get; }
    }
}
