using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Agent.Core.EventArgs;

namespace Agent.Core.Robot
{
    /// <summary>
    /// A robot that runs one script at a time and reports its start, end, stop, errors and log
    /// lines through events.
    /// </summary>
    public interface IRobot : IDisposable
    {
        event EventHandler<DataReceivedEventArgs> OnStart;
        event EventHandler<DataReceivedEventArgs> OnFinish;
        event EventHandler<DataReceivedEventArgs> OnStop;
        event EventHandler<DataReceivedEventArgs> OnRobotException;
        event EventHandler<LogRobotEventArgs> OnConnectionLog;
        event EventHandler<LogRobotEventArgs> OnLocalLog;

        string RobotScriptParamsResultJson { get; }
        Version MasterVersion { get; set; }
        bool IsBusy { get; }
        bool HaveLocalLicense { get; }

        Task StartAsync(byte[] robot, string entryPoint, string parameters, bool isDetailLog = true);
        Task StartAsync(string pathScriptFile, string entryPoint, string parameters, bool isDetailLog = true);
        Task StopAsync(bool withEvent = true);
        void SetCompetitiveLicense(string licString);
        void SetMasterVersion(Version version);
    }
}
