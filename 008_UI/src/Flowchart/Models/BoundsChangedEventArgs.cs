namespace UI.Flowchart.Models;

public sealed class BoundsChangedEventArgs : EventArgs
{
    public BoundsChangedEventArgs(bool isPositionChanged, bool isSizeChanged)
    {
        IsPositionChanged = isPositionChanged;
        IsSizeChanged = isSizeChanged;
    }

    public bool IsPositionChanged { get; }
    public bool IsSizeChanged { get; }
}
