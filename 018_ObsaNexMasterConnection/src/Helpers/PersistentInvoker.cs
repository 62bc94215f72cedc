/*
 * Wraps a SignalR HubConnection so remote hub calls outlast connection failures. Fire-and-forget
 * calls that fail are kept in InvokeQueue, and InvokeAllNotInvokedMethods later replays them in
 * order. Awaited calls either retry every five seconds until they succeed or are cancelled, or
 * fall back to a default value. A hub error reporting a missing method is never queued or retried;
 * it is logged and then rethrown or turned into the default. ChangeConnection swaps the connection
 * used by every later call, including replays of queued items.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Concurrent;

namespace ObsaNex.MasterConnection.Helpers
{


    /// <summary>
    /// One recorded hub call, holding the method name and its argument array, as queued for replay.
    /// </summary>
    public sealed class InvokeParameters
    {
        public string Name { get; set; } = "";

        public object[] Parameters { get; set; } = Array.Empty<object>();
    }

    public sealed class PersistentInvoker
    {
        /// <summary>
        /// IsMethodMissingException looks for this text inside HubException messages, ignoring
        /// case.
        /// </summary>
        private const string HubMethodNotExist = "HubException: Method does not exist";
        private readonly TimeSpan _delayBetweenTries = TimeSpan.FromSeconds(5);
        private readonly ILogger _logger;
        /// <summary>
        /// Not readonly so ChangeConnection can replace it; each attempt reads the current value.
        /// </summary>
        private HubConnection _connection;

        public PersistentInvoker(HubConnection connection, ILogger? logger = null)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));

            _logger = logger ?? NullLogger.Instance;
            InvokeQueue = new ConcurrentQueue<InvokeParameters>();
        }

        /// <summary>
        /// Calls that failed in InvokeAndForget wait here in arrival order. The queue is concurrent
        /// so the continuation thread and a replaying caller can use it at the same time.
        /// </summary>
        public ConcurrentQueue<InvokeParameters> InvokeQueue { get; }

        public void ChangeConnection(HubConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Starts the call without awaiting it, and the continuation acts only on failure. A
        /// missing method is logged and dropped. Any other failure queues the same name and
        /// arguments for InvokeAllNotInvokedMethods.
        /// </summary>
        public void InvokeAndForget(string name, params object[] parameters)
        {
            _connection.InvokeCoreAsync(name, parameters).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    var hubException = t.Exception.InnerExceptions?.OfType<HubException>().FirstOrDefault();
                    if (hubException != null && IsMethodMissingException(hubException))
                    {
                        _logger.LogError(hubException, "Method not exists: {name}", name);
                        return;
                    }

                    InvokeQueue.Enqueue(new InvokeParameters { Name = name, Parameters = parameters });
                }
            });
        }

        /// <summary>
        /// Replays queued calls oldest first. Each item is peeked, invoked and only then dequeued,
        /// so a call that throws stays at the head. For example, with three queued calls where the
        /// second fails, the first is removed, false is returned, and the second and third remain
        /// for the next run.
        /// </summary>
        public async Task<bool> InvokeAllNotInvokedMethods()
        {
            try
            {
                while (!InvokeQueue.IsEmpty)
                {
                    if (!InvokeQueue.TryPeek(out var invokeParameters))
                        return false;

                    await _connection.InvokeCoreAsync(invokeParameters.Name, invokeParameters.Parameters);
                    InvokeQueue.TryDequeue(out _);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Cannot invoke all not invoked methods");
                return false;
            }
        }

        /// <summary>
        /// Makes one attempt with the token. A missing method is logged and rethrown; any other
        /// failure passes the call to TryToInvoke, which keeps retrying.
        /// </summary>
        public async Task PersistInvokeAsync(string name, CancellationToken token = default, params object[] parameters)
        {
            try
            {
                await _connection.InvokeCoreAsync(name, parameters, token);
            }
            catch (HubException ex) when (IsMethodMissingException(ex))
            {
                _logger.LogError(ex, "Method not exists: {name}", name);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Cannot invoke remote method");

                var invokeParameters = new InvokeParameters { Name = name, Parameters = parameters };
                await TryToInvoke(invokeParameters, token);
            }
        }

        /// <summary>
        /// Loops until a call succeeds, waiting five seconds after each failure whatever its
        /// exception type. Cancellation is checked only at the top of each pass, which then throws
        /// OperationCanceledException.
        /// </summary>
        private async Task TryToInvoke(InvokeParameters invokeParameters, CancellationToken token = default)
        {
            var success = false;

            do
            {
                if (token.IsCancellationRequested)
                    throw new OperationCanceledException();

                try
                {
                    await _connection.InvokeCoreAsync(invokeParameters.Name, invokeParameters.Parameters, token);
                    success = true;
                }
                catch (Exception exception)
                {
                    await Task.Delay(_delayBetweenTries);
                    _logger.LogDebug(exception, "Cannot invoke remote method");
                }
            } while (!success);
        }

        public async Task<T> PersistInvokeAsync<T>(string name, CancellationToken token = default, params object[] parameters)
        {
            try
            {
                return await _connection.InvokeCoreAsync<T>(name, parameters, token);
            }
            catch (HubException ex) when (IsMethodMissingException(ex))
            {
                _logger.LogError(ex, "Method not exists: {name}", name);
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogDebug(exception, "Cannot invoke remote method");

                var invokeParameters = new InvokeParameters { Name = name, Parameters = parameters };
                return await TryToInvoke<T>(invokeParameters, token);
            }
        }

        /// <summary>
        /// The loop ends only by returning a result or by throwing on cancellation.
        /// </summary>
        private async Task<T> TryToInvoke<T>(InvokeParameters invokeParameters, CancellationToken token = default)
        {
            var success = false;

            do
            {
                if (token.IsCancellationRequested)
                    throw new OperationCanceledException();

                try
                {
                    return await _connection.InvokeCoreAsync<T>(invokeParameters.Name, invokeParameters.Parameters, token);
                }
                catch (Exception exception)
                {
                    await Task.Delay(_delayBetweenTries);
                    _logger.LogDebug(exception, "Cannot invoke remote method");
                }

            } while (!success);

            throw new Exception("Not reachable part of code has been reached");
        }

        /// <summary>
        /// Makes a single attempt with no retry. Any failure, including a missing method, is logged
        /// and returns defaultValue.
        /// </summary>
        public async Task<T> InvokeOrDefault<T>(string name, T defaultValue = default, CancellationToken token = default, params object[] parameters)
        {
            try
            {
                return await _connection.InvokeCoreAsync<T>(name, parameters, token);
                                                                                        
            }
            catch (HubException ex) when (IsMethodMissingException(ex))
            {
                _logger.LogError(ex, "Method not exists: {name}", name);
                return defaultValue;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Cannot invoke remote method");
                return defaultValue;
            }
        }

        public static bool IsMethodMissingException(HubException ex)
        {
            return ex.Message.Contains(HubMethodNotExist, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
