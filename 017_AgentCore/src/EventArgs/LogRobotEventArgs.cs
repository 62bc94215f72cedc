using System;

namespace Agent.Core.EventArgs
{
    public class LogRobotEventArgs : System.EventArgs
    {
        /// <summary>
        /// A null level or message throws ArgumentNullException. The time is stored exactly as
        /// passed.
        /// </summary>
        public LogRobotEventArgs(DateTime dateTime, string level, string message)
        {
            DateTime = dateTime;
            Level    = level ?? throw new ArgumentNullException(nameof(level));
            Message  = message ?? throw new ArgumentNullException(nameof(message));
        }
        
        internal DateTime DateTime { get; set; }
        internal string Level { get; set; }
        internal string Message { get; set; }
    }
}
