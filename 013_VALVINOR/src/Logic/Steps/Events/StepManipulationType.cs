namespace VALVINOR.Logic.Steps.Events
{
    /// <summary>
    /// The kind of edit a StepManipulationEventArgs reports; undo keys on it.
    /// </summary>
    public enum StepManipulationType
    {
        Add,
        Delete,
        Complex,
        OptionChanged,
        PropertyValueChanged,
        SettingPropertyChanged,
        FlowchartStepPositionChanged,
        FlowchartStepSizeChanged,
        FlowchartStepsDragged
    }
}
