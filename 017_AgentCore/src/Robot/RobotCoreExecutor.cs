using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Agent.Core.EventArgs;
using Agent.Core.Robot.Logging;
using Agent.Core.Robot.SerializationTypes;
using Agent.Logging;
using Agent.Properties;
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Extensions;
using VALVINOR.Logic;
using VALVINOR.Logic.Savers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Splat;
using EventHandler = VALVINOR.Engine.ExecutionManager.EventHandler;
using Parameter = VALVINOR.Logic.Parameter;

namespace Agent.Core.Robot
{
    /// <summary>
    /// Runs scripts through one reused ExecutionManager. Handlers are attached on each start and
    /// removed on finish or stop, so a later run never calls a handler twice.
    /// </summary>
    internal class RobotCoreExecutor : RobotBase
    {
        private ExecutionManager _exManager = new ExecutionManager();
        private string _competitiveLicense;
        private bool _isBusy;

        public override bool IsBusy => _isBusy;

        public override bool HaveLocalLicense => _exManager?.HaveLocalLicense ?? false;

        public override Version MasterVersion { get; set; }

        /// <summary>
        /// Runs once per process before first use, so platform setup is never repeated per run.
        /// </summary>
        static RobotCoreExecutor()
        {
            PreparePlatformCore();
        }

        protected override async Task StartCoreAsync(byte[] archiveFile, string entryPoint, string parameters, bool isDetailLog = true)
        {
            AgentLogger.Debug("Robot: starting");
            AgentLogger.Trace($"Robot: {entryPoint} {parameters}");

            // Marked busy before unpacking. The catch clears the flag so a failed unpack does not
            // leave the robot busy, then rethrows the original exception.
            _isBusy = true;

            string pathScriptFile;

            try
            {
                DataProvider.PrepareData(archiveFile, entryPoint, out pathScriptFile);
            }
            catch
            {
                _isBusy = false;
                throw;
            }

            // Goes through the base path overload, which clears result and error state again and
            // then dispatches to the path StartCoreAsync.
            await StartAsync(pathScriptFile, entryPoint, parameters, isDetailLog);
         }

        protected override async Task StartCoreAsync(string pathScriptFile, string entryPoint, string parameters, bool isDetailLog = true)
        {
            AgentLogger.Debug("Robot: starting");
            AgentLogger.Trace($"Robot: {entryPoint} {parameters}");

            Exception exception;

            _isBusy = true;

            // The dependency service is optional. When it is not registered, project dependencies
            // are not downloaded.
            var serv   = Locator.Current.GetService<ObsaNex.Nuget.ILocalDependencyService>();
            if (serv is not null)
            {
                try
                {
                    await serv.DownloadAndInitializationFromProjectAsync(pathScriptFile);
                }
                catch
                {
                    _isBusy = false;
                    throw;
                }
            }

            var fileInfo = new FileInfo(pathScriptFile);
            var script = new FileSaver(fileInfo.FullName).ReadScript(out exception);

            // A null script means the read failed. The busy flag is cleared before throwing so the
            // robot can be started again.
            if (script == null)
            {
                _isBusy = false;
                throw new System.IO.IOException("Robot can't read script file: " + exception.Message);
            }

            // Empty or whitespace parameters leave every script parameter at its stored value.
            if (!string.IsNullOrWhiteSpace(parameters))
            {
                try
                {
                    FillScriptParams(script, parameters);
                }
                catch
                {
                    _isBusy = false;
                    throw;
                }
            }

            _exManager.Directory = fileInfo.DirectoryName;
            // These must be paired with Unsubcribe, otherwise each restart on the same manager
            // adds another copy of every handler.
            _exManager.OnRuntimeException += ExManager_OnRuntimeException;
            _exManager.OnScriptException += ExManager_OnScriptException;
            _exManager.OnFinish += ExManager_OnFinish;
            _exManager.OnLog += ExManager_OnLog;
            // Passed on every start so a license set between runs is used by the next one.
            _exManager.SetCompetitiveLicense(_competitiveLicense);
            #pragma warning disable 4014
            // Runs the script off the caller's thread, so OnStartEvent fires while the script is
            // already running rather than after it ends.
            var runningTask = System.Threading.Tasks.Task.Run(() => _exManager.StartAsync(script, null, null, isDetailLog));
            #pragma warning restore 4014

            AgentLogger.Info("Robot: Robot is started.");
            OnStartEvent();

            // Awaiting surfaces script start failures to the caller. The finally clears the busy
            // flag on success and failure alike.
            try
            {
                await runningTask.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                AgentLogger.Error($"Robot: exception on start {e}");
                Unsubcribe();
                throw;
            }
            finally
            {
                _isBusy = false;
            }
        }


        public override async Task StopAsync(bool withEvent = true)
        {
            // Handlers are removed before Stop, so a finish raised by stopping does not also send
            // a finish event.
            Unsubcribe();
            _exManager.Stop();
            _isBusy = false;

            if (withEvent)
            {
                OnStopEvent();
            }
        }

        public override void SetCompetitiveLicense(string licString)
        {
            _competitiveLicense = licString;
        }

        private void ExManager_OnFinish(ExecutionManager manager)
        {
            // With an empty context no result line is logged, and RobotScriptParamsResultJson
            // keeps the empty value set at start.
            if (manager.Context.Count > 0)
            {
                var parameters = CreateSentParameters(manager.Context);
                // LogOutputData recognises this exact prefix followed by a single space. Both
                // sides must stay in step.
                LogOutputData("------End_params " + parameters);
            }

            Unsubcribe();
            AgentLogger.Info("Robot: exited");
            OnFinishEvent();
        }

        private void ExManager_OnScriptException(ScriptExceptionInfo exceptionInfo)
        {
            var exception = exceptionInfo.Exception;
            LogOutputData("Script exception:");
            LogErrorData(exception.Message);
            LogOutputData(exception.StackTrace);
        }

        private void ExManager_OnRuntimeException(ScriptExceptionInfo exceptionInfo)
        {
            var exception = exceptionInfo.Exception;
            LogOutputData("Runtime exception:");
            LogErrorData(exception.Message);
            LogOutputData(exception.StackTrace);
        }

        private void ExManager_OnLog(object sender, LogEventInfo e)
        {
            OnConnectionLogEvent(new LogRobotEventArgs(e.TimeStamp, e.Level.Name, e.Message));
        }

        /// <summary>
        /// Flattens each context entry into strings. A null value becomes "null" and a null type
        /// becomes "object". For example, an Int32 entry with value 3 gives Value "3" and DataType
        /// "System.Int32".
        /// </summary>
        private static string CreateSentParameters(Context managerContext)
        {
            var returnParameters = new FinishedScriptParameters(managerContext
                                                                .Select(s =>
                                                                            new ComplexTaskParameters
                                                                            {
                                                                                Name     = s?.Name,
                                                                                Value    = s?.Value?.ToString() ?? "null",
                                                                                DataType = s?.Type?.ToString() ?? "object"
                                                                            }).ToList());

            return JsonConvert.SerializeObject(returnParameters);
        }

        private static void PreparePlatformCore()
        {
            if (!UriParser.IsKnownScheme("pack"))
            {
                // Вызываем статический конструктор PackUriHelper
                // чтобы после этого в UriParser появился Scheme "pack"
                PackUriHelper.UriSchemePack.Equals("pack");
            }

            ActivityManager.Reload(false);

            // Разрешаем сборке BR.Core загружать сборки из каталога robot. Это очень важный момент
            // Потому что иначе могут одни и те же сборки из каталога robot загружаться ДВА РАЗА,
            // и соответственно ломаться.

            AssemblyLoadContext.Default.AllowResolvingFromAssemblyDirectory(typeof(RobotCoreExecutor).Assembly);
        }

        /// <summary>
        /// Matches top-level JSON properties to script parameters by name. Parameters missing from
        /// the JSON keep their values, and extra JSON properties are ignored. Invalid JSON or
        /// unparsable values throw out of the start.
        /// </summary>
        private void FillScriptParams(VALVINOR.Logic.Script script, string parameters)
        {
            var xParams        = JObject.Parse(parameters);
            var deserialParams = xParams.Children().Values();
            // An empty JSON object changes nothing.
            if (deserialParams.Count() == 0)
            {
                return;
            }

            var scriptParams = script.Params;

            for (var i = 0; i < scriptParams.Count; i++)
            {
                var paramFromFile = deserialParams.FirstOrDefault(jItem => jItem.Path == scriptParams[i].Name);
                if (paramFromFile != null)
                {
                    if (scriptParams[i].Type == typeof(List<object>))
                    {
                        scriptParams[i].Value = paramFromFile.Values().ToArray().Values().Select(c => c).ToList();
                    }
                    else if (scriptParams[i].Type == typeof(List<int>))
                    {
                        // Each element is parsed from its text, so a non-integer element throws
                        // FormatException.
                        scriptParams[i].Value = paramFromFile.Values().ToArray().Values().Select(c => int.Parse(c.ToString())).ToList();
                    }
                    else if (scriptParams[i].Type == typeof(List<string>))
                    {
                        scriptParams[i].Value = paramFromFile.Values().ToArray().Values().Select(c => c.ToString()).ToList();
                    }
                    else if (scriptParams[i].Type == typeof(int))
                    {
                        // Throws on non-numeric text or a value outside the Int32 range.
                        scriptParams[i].Value = int.Parse(paramFromFile.ToString());
                    }
                    else if (scriptParams[i].Type == typeof(string))
                    {
                        scriptParams[i].Value = paramFromFile.ToString();
                    }
                    else if (scriptParams[i].Type == typeof(bool))
                    {
                        // bool.Parse ignores case, so both JSON true and the text "True" are
                        // accepted.
                        scriptParams[i].Value = bool.Parse(paramFromFile.ToString());
                    }
                    else
                    {
                        // Any other declared type receives the raw JSON text of the value.
                        scriptParams[i].Value = paramFromFile.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so finish followed by stop is
        /// harmless.
        /// </summary>
        private void Unsubcribe()
        {
            _exManager.OnRuntimeException -= ExManager_OnRuntimeException;
            _exManager.OnScriptException  -= ExManager_OnScriptException;
            _exManager.OnFinish           -= ExManager_OnFinish;
            _exManager.OnLog              -= ExManager_OnLog;
        }

        public override void SetMasterVersion(Version version)
        {
            MasterVersion = version;
        }
    }
}
