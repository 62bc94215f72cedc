/*
 * Records a sent message with its id and how long it may wait for an answer. The stopwatch starts
 * in the constructor, so IsTimeouted measures from creation. Equality and hashing use only the id,
 * so two monitors for the same message compare equal.
 */
using ObsaNex.Helpers.Pipes.Messages;
using System.Diagnostics;

namespace ObsaNex.Helpers.Pipes.Managers.Monitors
{
    public sealed class SentMessageMonitor : IEquatable<SentMessageMonitor>
    {
        private readonly Stopwatch _internalTimer;

        public SentMessageMonitor(Guid id, IPipeMessage message, TimeSpan timeout)
        {
            Id = id;
            Message = message;
            Timeout = timeout;
            _internalTimer = new Stopwatch();
            _internalTimer.Start();
        }

        public Guid Id { get; }

        public IPipeMessage Message { get; }

        public TimeSpan Timeout { get; }

        /// <summary>
        /// Turns true once elapsed time reaches Timeout, inclusive. With a 5 second timeout it is
        /// already true at exactly 5 seconds.
        /// </summary>
        public bool IsTimeouted() => _internalTimer.Elapsed >= Timeout;

        public override bool Equals(object obj)
        {
            // Anything that isn't a SentMessageMonitor, null included, compares unequal.
            var sentMessage = obj as SentMessageMonitor;
            if (sentMessage == null)
                return false;

            return Equals(sentMessage);
        }

        public bool Equals(SentMessageMonitor? other)
        {
            if (other == null)
                return false;

            return NotNullEquals(other);
        }

        private bool NotNullEquals(SentMessageMonitor other) => Id == other.Id;

        public override int GetHashCode()
        {
            return (Id).GetHashCode();
        }
    }
}
