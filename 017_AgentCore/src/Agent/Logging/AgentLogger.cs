using System;
using NLog;

namespace Agent.Logging
{
    /// <summary>
    /// The Agent's own log: the NLog logger named "AgentLogger".
    /// </summary>
    public static class AgentLogger
    {
        private static readonly Logger _logger = LogManager.GetLogger("AgentLogger");

        public static void Info(string message) => _logger.Info(message);

        public static void Debug(string message) => _logger.Debug(message);

        public static void Trace(string message) => _logger.Trace(message);

        public static void Warning(string message) => _logger.Warn(message);

        public static void Error(string message) => _logger.Error(message);

        public static void Error(Exception exception) => _logger.Error(exception);
    }
}
