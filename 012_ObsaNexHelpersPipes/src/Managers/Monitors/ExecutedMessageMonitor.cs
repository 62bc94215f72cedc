/*
 * Tracks one request sent with SendAndWaitAsync. The sender awaits the IsCompleted task and then
 * reads ReturnedMessage, so the reply must be stored before that task is completed.
 */
using ObsaNex.Helpers.Pipes.Messages;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.Pipes.Managers.Monitors
{
    public sealed class ExecutedMessageMonitor
    {
        public ExecutedMessageMonitor(Guid id)
        {
            Id = id;
            IsCompleted = new TaskCompletionSource<bool>();
        }

        public Guid Id { get; }

        public TaskCompletionSource<bool> IsCompleted { get; }

        public ICompletedMessage ReturnedMessage { get; set; }
    }
}
