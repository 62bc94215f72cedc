namespace BR.Master.Queues;

/// <summary>
/// Tells the Master server that a robot finished processing a queue item, with its outcome and output.
/// </summary>
public class QueueItemConfirmApiInputData
{
    public Guid QueueItemId { get; set; }
    public bool IsSuccess { get; set; }
    public string? OutputData { get; set; }
}
