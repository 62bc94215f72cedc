using EVVIVIO.Recorder.Actions;
using System.Collections.Immutable;

namespace EVVIVIO.Recorder.Rpc.Messages;

/// <summary>
/// Recorder actions message.
/// </summary>
public sealed class RecorderActionsMessage
{
    private readonly ImmutableArray<RecorderAction> _actions = ImmutableArray<RecorderAction>.Empty;

    /// <summary>
    /// Gets a collection of actions.
    /// </summary>
    public ImmutableArray<RecorderAction> Actions
    {
        get => _actions;
        // Both an unset array and a default array read back as empty, so enumerating Actions never
        // throws.
        init => _actions = value.IsDefault ? ImmutableArray<RecorderAction>.Empty : value;
    }
}
