namespace VALVINOR.Logic.Steps.Events
{
    /// <summary>
    /// One step moved by a drag on the flowchart.
    /// </summary>
    public class FlowchartStepDragData
    {
        public FlowchartStepDragData(AbstractStep step)
        {
            Step = step;
        }

        public AbstractStep Step { get; }
    }
}
