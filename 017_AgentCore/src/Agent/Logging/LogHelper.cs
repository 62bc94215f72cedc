using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Agent.Logging
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes every logger's lines (the Agent's and the robot's) to
        /// &lt;program folder&gt;/logs/&lt;name&gt;.log.
        /// </summary>
        public static void ConfigurateLog(string name)
        {
            var file = new FileTarget(name)
            {
                FileName = Path.Combine(AppContext.BaseDirectory, "logs", name + ".log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}",
            };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(file);
            LogManager.Configuration = config;
        }
    }
}
