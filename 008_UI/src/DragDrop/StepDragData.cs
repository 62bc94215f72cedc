using System.Numerics;
using VALVINOR.Logic;

namespace UI.DragDrop;

/// <summary>
/// The data of a step drag (format "StepDragFormat"): the dragged steps, the container they come
/// from (null for new steps from the activity panel) and, once dropped, the drop point in flowchart
/// coordinates.
/// </summary>
public class StepDragData
{
    public StepDragData(IList<AbstractStep> steps, AbstractStep? sourceContainer)
    {
        Steps = steps;
        SourceContainer = sourceContainer;
    }

    public IList<AbstractStep> Steps { get; }

    public AbstractStep? SourceContainer { get; }

    public Vector2 DropPositionOnFlowchart { get; set; }
}
