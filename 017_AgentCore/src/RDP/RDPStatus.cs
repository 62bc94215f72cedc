namespace Agent.Core.RDP
{
    /// <summary>
    /// Outcome of Open. When Started is false, Message carries the failure text.
    /// </summary>
    class RDPStatus
    {
        public bool Started { get; }
        public string Message { get; }

        public RDPStatus(bool started, string message)
        {
            Started = started;
            Message = message;
        }
    }
}
