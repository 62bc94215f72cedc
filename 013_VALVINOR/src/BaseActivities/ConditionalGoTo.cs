using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;

namespace VALVINOR.BaseActivities;

/// <summary>
/// A flowchart jump taken when Condition is true (the "true" connector to Target); otherwise the
/// flow goes on along the "false" connector.
/// </summary>
[ScreenName("Conditional go to")]
[Description("Goes to the target step when the condition is true")]
public class ConditionalGoTo : GoToBase
{
    [ScreenName("Condition")]
    [Description("Whether to go to the target step")]
    [IsRequired]
    public bool Condition { get; set; }

    /// <inheritdoc/>
    public override ControlAction Next() => Condition ? ControlAction.StepByID(Target, null) : ControlAction.Default;
}
