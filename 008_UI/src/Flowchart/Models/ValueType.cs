namespace UI.Flowchart.Models;

/// <summary>
/// The Studio's flowchart arrow imports this name (as an alias beside System.ValueType); no
/// member of it is read yet.
/// </summary>
public enum ValueType
{
}
