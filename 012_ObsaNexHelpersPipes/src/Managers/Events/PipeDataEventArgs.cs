/*
 * Event payload that carries one received object to MessageReceived subscribers: a pipe message or
 * echoed text.
 */
using ObsaNex.Helpers.Pipes.Managers;

namespace ObsaNex.Helpers.Pipes.Managers.Events
{
    public sealed class PipeDataEventArgs : EventArgs
    {
        public PipeDataEventArgs(object message)
        {
            PipeData = message;
        }

        public object PipeData { get; }
    }
}
