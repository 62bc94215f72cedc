namespace Studio.ViewModels.ProjectScreen.Panels.Enums;

/// <summary>Which breakpoints the breakpoints panel lists: of every open script, of the project's scripts, of the current script.</summary>
public enum BreakpointDisplayType
{
    All,
    Project,
    Script
}
