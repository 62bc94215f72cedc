using System;
using NLog;

namespace Agent.Core.Robot.Logging
{
    /// <summary>
    /// Thin wrapper over the NLog logger named "RobotLogger", so NLog configuration can route robot
    /// output by that name.
    /// </summary>
    static class RobotLogger
	{
		static private Logger _logger = LogManager.GetLogger("RobotLogger");

		static internal void Fatal(string message)
		{
			 _logger.Fatal(message);
		}

		static internal void Fatal(Exception exp)
		{
            _logger.Fatal(exp);
		}

        static internal void Error(string message)
		{
			_logger.Error(message);
		}

        static internal void Error(Exception exp)
		{
            _logger.Error(exp);
        }

		static internal void Warning(string message)
		{
			_logger.Warn(message);
		}

        static internal void Info(string message)
		{
			_logger.Info(message);
		}

		static internal void Debug(string message)
		{
			_logger.Debug(message);
		}

		static internal void Trace(string message)
		{
			_logger.Trace(message);
		}
	}
}
