namespace UI.Flowchart.Enums;

public enum NodeSide
{
    Top,
    Right,
    Bottom,
    Left
}
