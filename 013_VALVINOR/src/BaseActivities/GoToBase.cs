using VALVINOR.Core;
using VALVINOR.Core.Attributes;

namespace VALVINOR.BaseActivities;

/// <summary>
/// Base of the flowchart jumps: Target holds the id of the step to go to, which the step shows
/// as its GoToTargetId.
/// </summary>
public abstract class GoToBase : Activity
{
    [ScreenName("Target")]
    [Description("Id of the step to go to")]
    [IsGoToTargetSelector]
    [IsStepIDChooser]
    public string Target { get; set; }

    public override void Execute(int? optionID)
    {
    }
}
