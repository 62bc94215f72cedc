using System.Reactive;
using ReactiveUI;

namespace Agent.Interactions
{
    public static class MessageInteractions
    {
        /// <summary>
        /// The message of a failed connect; the handler shows it and completes once it is closed.
        /// </summary>
        public static Interaction<string, Unit> ConnectionError { get; } = new();
    }
}
