namespace Activities.Interactive;

/// <summary>
/// Shows the dialog that an activity of type T describes, and completes when the dialog closes.
/// The host program (Studio, Agent) registers one for each activity in Splat; the activity resolves
/// it when it runs.
/// </summary>
public interface IMessage<in T>
{
    Task ShowAsync(T message, CancellationToken cancellationToken);
}
