namespace VALVINOR.Engine.Enums
{
    /// <summary>
    /// Each value has a matching ControlAction factory of the same name.
    /// </summary>
    internal enum ControlActionType
    {
        Default,
        Parent, //in Sequence type RootActivities
        ReturnFromContainer, //in InvokeRobot type RootActivities
        Next, //in Containers like IFElse, Branch run step after current container.
        BreakOtherBranch,
        SmoothStop,
        Branch,
        NextBranch,
        StepByID, //executes step by id
        ContinueLoop,
        BreakLoop,
        Return,
        Exception
    }
}
