/*
 * Runs one side of a two-pipe link: it reads messages from a client pipe named ReadingPipeName and
 * writes to a server pipe named WritingPipeName, both through the stream manager. ConnectAsync
 * waits for both pipes, then starts a background read loop that offers each message to Handlers in
 * order. In First mode with pinging on, it also starts a ping loop. Data messages are
 * acknowledged, so Send can track them in SentMessages against Timeout, and SendAndWaitAsync parks
 * a monitor in ExecutingMessages until a completion arrives. When a loop ends, Disconnect raises
 * Disconnected, which starts TryReconnectAsync; the echo options instead run a text echo server or
 * client.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ObsaNex.Helpers.Pipes.Exceptions;
using ObsaNex.Helpers.Pipes.Handlers;
using ObsaNex.Helpers.Pipes.Managers.Data;
using ObsaNex.Helpers.Pipes.Managers.Events;
using ObsaNex.Helpers.Pipes.Managers.Monitors;
using ObsaNex.Helpers.Pipes.Messages;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Options;
using ObsaNex.Helpers.Pipes.Utils;
using ObsaNex.Helpers.StreamManagers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;

namespace ObsaNex.Helpers.Pipes.Managers
{
    public sealed class PipeManager : IPipeManager, IDisposable
    {
        /// <summary>
        /// "." names the local machine for NamedPipeClientStream.
        /// </summary>
        private const string LocalComputer = ".";
        private readonly ILogger<PipeManager> _logger;
        private readonly ITypedStreamManager _streamManager;
        private SemaphoreSlim _readSemaphore;
        private SemaphoreSlim _writeSemaphore;
        private SemaphoreSlim _reconnectSemaphore;
        /// <summary>
        /// Set while ReconnectAsync runs; Disconnect checks it and does nothing during that time.
        /// </summary>
        private bool _reconnecting;
        /// <summary>
        /// Size of the single read each echo client gets; only the bytes from that one read are
        /// echoed.
        /// </summary>
        private const int EchoServerBufferSize = 512;
        private readonly Action<IHandshakeMessage>? _callbackHandler;
        /// <summary>
        /// Keeps ConnectEchoServerAsync accepting clients; Disconnect clears it.
        /// </summary>
        private bool _isEchoServerRunning;
        private readonly bool _isEchoClient;
        private readonly bool _isEchoServer;
        private readonly string _echoServerPipeName;

        public PipeManager(PipeManagerOptions options, ILogger<PipeManager> logger, ITypedStreamManager streamManager)
        {
            _isEchoServer = options.IsEchoServer;
            _isEchoClient = options.IsEchoClient;
            _echoServerPipeName = options.EchoServerPipeName;
            _callbackHandler = options.EchoServerCallback;
            PingEnabled = options.PingEnabled;
            ReconnectPolicy = options.ReconnectPolicy;
            // An infinite Timeout switches off the timeout checks in the read loop, the ping loop
            // and sent-message tracking.
            IsTimeoutEnabled = options.Timeout != System.Threading.Timeout.InfiniteTimeSpan;
            Mode = options.ManagerMode;
            MessageReceived += (_, _) => { };
            // Every Disconnected raise starts a reconnect, which does nothing unless the reconnect
            // policy is enabled; the returned task isn't awaited.
            Disconnected += (sender, e) => TryReconnectAsync();
            ReadingPipeName = options.ReadingPipeName;
            WritingPipeName = options.WritingPipeName;
            PingRate = options.PingRate;
            Timeout = options.Timeout;
            Timer = new Stopwatch();
            SentMessages = new();
            ExecutingMessages = new();

            // Both echo roles get streams from DefaultPipeStream rather than the configured pipe
            // names; the echo server opens its own pipes in ConnectEchoServerAsync.
            if (_isEchoServer || _isEchoClient)
            {
                _isEchoServerRunning = true;
                _reconnecting = false;

                ReadingStream = DefaultPipeStream.ClientStream();
                WritingStream = DefaultPipeStream.ServerStream();
            }
            else
            {
                _isEchoServerRunning = false;

                ReadingStream = new NamedPipeClientStream(LocalComputer, ReadingPipeName, PipeDirection.In, PipeOptions.Asynchronous);
                // This side is the pipe server for WritingPipeName, so the peer must open that
                // name as a client.
                WritingStream = NativeNamedPipe.CreateNamedPipeServerStream(WritingPipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeOptions.Asynchronous);
            }
            _logger = logger;
            _streamManager = streamManager;
            // Each semaphore admits one caller at a time: one read, one write start and one
            // reconnect.
            _readSemaphore = new SemaphoreSlim(1, 1);
            _writeSemaphore = new SemaphoreSlim(1, 1);
            _reconnectSemaphore = new SemaphoreSlim(1, 1);

            // Order matters: ConsumeMessage offers a message to handlers in this order and stops
            // at the first whose Handle returns true.
            Handlers = new();
            if (PingEnabled)
            {
                // First mode consumes pongs and sends the pings; the other mode answers each ping
                // with a pong.
                if (Mode == PipeManagerMode.First)
                {
                    Handlers.Add(new PongMessageHandler());
                }
                else //Second connected must respond ping
                {
                    Handlers.Add(new PingMessageHandler(_ =>
                    {
                        WriteToPipeAsync(PongMessage.Default);
                    }));
                }
            }

            Handlers.Add(new CustomMessageHandler<DataMessage>(HandleDataMessage));
            Handlers.Add(new CustomMessageHandler<DataReceivedMessage>(HandleDataRecievedMessage, true));
            Handlers.Add(new CustomMessageHandler<IExecutedMessage>(Execute));
            // The completion handler gets TryGetMonitor, so it can find the SendAndWaitAsync
            // monitor waiting on the completed message's id.
            Handlers.Add(new CompletedMessageHandler(TryGetMonitor));
            Handlers.Add(new CustomMessageHandler<IHandshakeMessage>(HandleHandshakeMessage, true));

        }

        public List<IMessageHandler> Handlers { get; }

        public event EventHandler<PipeDataEventArgs>? MessageReceived;

        public event EventHandler? Disconnected;

        public ConcurrentDictionary<Guid, SentMessageMonitor> SentMessages { get; }
        public ConcurrentDictionary<Guid, ExecutedMessageMonitor> ExecutingMessages { get; }

        /// <summary>
        /// Online only while both pipes are connected; losing either one ends the read and ping
        /// loops.
        /// </summary>
        public bool IsOnline => ReadingStream.IsConnected && WritingStream.IsConnected;

        public string ReadingPipeName { get; private set; }

        public string WritingPipeName { get; private set; }

        public TimeSpan Timeout { get; }

        private Stopwatch Timer { get; }

        public PipeManagerMode Mode { get; set; }

        public bool IsTimeoutEnabled { get; private set; }

        private NamedPipeClientStream ReadingStream { get; set; }
        private NamedPipeServerStream WritingStream { get; set; }

        public PipeReconnectOptions ReconnectPolicy { get; }

        /// <summary>
        /// In echo server mode this runs the accept loop, which returns only after Disconnect
        /// clears the running flag or cancellation throws. Every other mode, echo client included,
        /// does the two-pipe connect.
        /// </summary>
        public async Task ConnectAsync(CancellationToken cancellationToken = default!)
        {
            if (_isEchoServer)
            {
                await ConnectEchoServerAsync(cancellationToken);
            }
            else
            {
                await ConnectDefaultAsync(cancellationToken);
            }
        }

        private async Task ConnectDefaultAsync(CancellationToken cancellationToken)
        {
            // Both waits run together; the call finishes only when both pipes are connected, or
            // throws if the token cancels.
            await Task.WhenAll(WritingStream.WaitForConnectionAsync(cancellationToken), ReadingStream.ConnectAsync(cancellationToken)).ConfigureAwait(false);
            _logger?.LogInformation("{Mode} pipe manager connected", Mode);

            // All message reads and writes go through the stream manager, so it is bound before
            // the loops start.
            _streamManager!.BindToStreams(ReadingStream, WritingStream);

            Timer.Restart();
            // Not awaited: the read loop runs in the background, and ConnectAsync returns once
            // both pipes are connected.
            StartListeningAsync();

            if (PingEnabled)
            {
                if (Mode == PipeManagerMode.First)
                    StartSendPinging();
            }
        }

        /// <summary>
        /// Reads until the pipes drop, a timeout hits or the pipe breaks with an IOException, then
        /// calls Disconnect.
        /// </summary>
        private async Task StartListeningAsync()
        {
            while (IsOnline)
            {
                if (IsTimeouted())
                {
                    break;
                }

                try
                {
                    // Throws OperationCanceledException when no message arrives within Timeout.
                    var message = await ReadFromPipeAsync();

                    // Each received message resets the idle timer that IsTimeouted and the ping
                    // loop check.
                    Timer.Restart();

                    // Handling runs on the thread pool, so a slow handler doesn't stall reading;
                    // messages can therefore be handled out of order.
                    _ = Task.Run(() => ConsumeMessage(message));

                }
                catch (OperationCanceledException)
                {
                    // A read that waited Timeout without data lands here. The timer was restarted
                    // before that read began, so it has usually passed Timeout and the loop ends;
                    // otherwise the loop waits PingRate and reads again.
                    if (IsTimeouted())
                    {
                        break;
                    }
                    await Task.Delay(PingRate);
                    continue;
                }
                catch (IOException ex)
                {
                    // A broken pipe ends the loop, so Disconnect below still runs.
                    _logger?.LogError(ex, "Error while reading from stream");
                    break;
                }


            }

            Disconnect();
        }

        /// <summary>
        /// Example with Timeout 30 s: true if no message has been read for over 30 s, or if any
        /// tracked sent message has waited 30 s without its DataReceivedMessage acknowledgement.
        /// </summary>
        private bool IsTimeouted()
        {
            if (!IsTimeoutEnabled)
                return false;

            return Timer.Elapsed > Timeout || IsSentMessagesTimeout();
        }

        private void ConsumeMessage(IPipeMessage message)
        {
            // Only handlers whose CanHandle accepts the message are tried, and a handler returning
            // false lets later ones handle it too. A message no handler accepts is dropped.
            foreach (var handler in Handlers.Where(handler => handler.CanHandle(message)))
            {
                _logger?.LogTrace("{Handler} fired with message {MessageId}", handler, message.Id);
                if (handler.Handle(message))
                    return;
            }
        }
        /// <summary>
        /// Raises MessageReceived, then acknowledges with a DataReceivedMessage so the sender can
        /// drop the message from its SentMessages.
        /// </summary>
        private void HandleDataMessage(DataMessage message)
        {
            OnMessageRecieved(message);
            WriteToPipeAsync(new DataReceivedMessage(message));
        }

        /// <summary>
        /// With timeouts on, an acknowledgement must match a message this side sent and still
        /// tracks; an unknown or repeated id throws. With timeouts off nothing is tracked and
        /// acknowledgements are ignored.
        /// </summary>
        private void HandleDataRecievedMessage(DataReceivedMessage message)
        {
            if (IsTimeoutEnabled)
                if (!SentMessages.TryRemove(message.PreviousMessage.Id, out _))
                    throw new ArgumentException($"Message {message.Id} was not sent");
        }

        /// <summary>
        /// Runs the received request against this manager, then replies with a CompletedMessage so
        /// the sender's SendAndWaitAsync can finish.
        /// </summary>
        private void Execute(IExecutedMessage executedMessage)
        {
            executedMessage.Execute(this);
            WriteToPipeAsync(new CompletedMessage(executedMessage));
        }

        /// <summary>
        /// Returns null when no SendAndWaitAsync call waits on that id, for example after a
        /// cancelled call removed its monitor.
        /// </summary>
        private ExecutedMessageMonitor TryGetMonitor(Guid messageId)
        {
            if (ExecutingMessages.TryGetValue(messageId, out var monitor))
                return monitor;

            return null;
        }

        private bool IsSentMessagesTimeout()
        {

            if (!IsTimeoutEnabled)
                return false;

            if (!SentMessages.IsEmpty)
                return SentMessages.Values.Any((SentMessageMonitor sm) => sm.IsTimeouted());

            return false;
        }

        /// <summary>
        /// Holds the lock while WriteAsync is called and releases it when the call returns its
        /// task. Failures thrown by that call are logged and rethrown as InvalidOperationException;
        /// failures of the returned task reach whoever awaits it.
        /// </summary>
        private Task WriteToPipeAsync(IPipeMessage message)
        {
            try
            {
                _writeSemaphore.Wait();
                _logger?.LogTrace("Message {0} written to Pipe", message.Id);
                return _streamManager.WriteAsync(message);

            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error while writing to stream");
                throw new InvalidOperationException("Error while writing to stream", ex);
            }
            finally
            {
                _writeSemaphore.Release();
            }
        }

        /// <summary>
        /// Races the stream manager's read against a delay of Timeout; if the delay wins, it throws
        /// OperationCanceledException, which the read loop treats as an idle period. With an
        /// infinite Timeout the delay never completes, so the read waits for data.
        /// </summary>
        private async Task<IPipeMessage> ReadFromPipeAsync(Stream data = null!)
        {
            try
            {
                await _readSemaphore.WaitAsync();
                // ContinueWith turns the delay into a Task<object>, so it can race the read task
                // in WhenAny.
                var delayTask = Task.Delay(Timeout).ContinueWith(e => (object)e);
                var result = await Task.WhenAny(_streamManager.ReadAsync(data), delayTask).ConfigureAwait(false);
                if (result == delayTask)
                    throw new OperationCanceledException();

                // The read task won; awaiting it returns the message or rethrows its failure, such
                // as an IOException.
                return await (Task<dynamic>)result;
            }
            finally
            {
                _readSemaphore.Release();
            }

        }

        private void OnMessageRecieved(IPipeMessage pipeData)
        {
            MessageReceived?.Invoke(this, new PipeDataEventArgs(pipeData));
        }

        /// <summary>
        /// NumberOfTries of 0 retries without limit. With 3, at most three attempts run, each
        /// failure followed by RetryEvery.
        /// </summary>
        private async Task ReconnectAsync(CancellationToken token = default!)
        {
            // i counts attempts only for a finite policy; with the infinite value the loop runs
            // until an attempt brings IsOnline up.
            for (int i = 1; ReconnectPolicy.NumberOfTries == PipeReconnectOptions.InfinityNumberOfTries || i <= ReconnectPolicy.NumberOfTries;)
            {
                try
                {
                    // New stream objects are needed on each attempt, because ClosePipes closes the
                    // previous ones and a closed stream can't be reused.
                    ReadingStream = new NamedPipeClientStream(LocalComputer, ReadingPipeName, PipeDirection.In, PipeOptions.Asynchronous);
                    WritingStream = NativeNamedPipe.CreateNamedPipeServerStream(WritingPipeName, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances, PipeOptions.Asynchronous);

                    // Runs the full connect again, which also binds the streams, restarts the read
                    // loop and, in First mode, restarts pinging.
                    await ConnectAsync(token);

                    _streamManager.BindToStreams(ReadingStream, WritingStream);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Reconnect exception.");
                }

                if (IsOnline)
                {
                    _reconnecting = false;
                    break;
                }

                // Closes whatever a half-finished attempt connected before waiting RetryEvery.
                ClosePipes();

                await Task.Delay(ReconnectPolicy.RetryEvery);

                if (ReconnectPolicy.NumberOfTries != PipeReconnectOptions.InfinityNumberOfTries) i++;
            }
        }

        /// <summary>
        /// The semaphore and _reconnecting let only one reconnect run at a time. Later Disconnected
        /// raises wait for it. Pending connects are cancelled after 100 seconds.
        /// </summary>
        private async Task TryReconnectAsync()
        {
            if (ReconnectPolicy.Enabled)
            {
                await _reconnectSemaphore.WaitAsync();
                if (!_reconnecting)
                {
                    using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(100)))
                    {
                        _reconnecting = true;
                        await ReconnectAsync(timeoutTokenSource.Token);
                    }
                    // Also after every attempt failed, so a later Disconnect closes the pipes and
                    // reconnects again.
                    _reconnecting = false;

                }
                _reconnectSemaphore.Release();
            }
        }

        /// <summary>
        /// Stops the idle timer, then raises Disconnected, which starts TryReconnectAsync through
        /// the constructor's subscription.
        /// </summary>
        private void OnDisconnected()
        {
            _logger?.LogInformation("Disconnected from pipe");
            Timer.Stop();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing while a reconnect runs, so a failing attempt's read loop can't start a
        /// second reconnect. Otherwise it stops the echo accept loop, closes both pipes and raises
        /// Disconnected.
        /// </summary>
        public void Disconnect()
        {
            if (_reconnecting)
                return;

            _isEchoServerRunning = false;
            ClosePipes();
            OnDisconnected();
        }

        /// <summary>
        /// Only connected streams are closed; a stream that never connected is left as it is.
        /// </summary>
        private void ClosePipes()
        {
            if (WritingStream.IsConnected)
            {
                WritingStream.Close();
            }

            if (ReadingStream.IsConnected)
            {
                ReadingStream.Close();
            }
        }

        /// <summary>
        /// Closes the pipes without raising Disconnected, so no reconnect starts.
        /// </summary>
        public void Dispose()
        {
            ClosePipes();
        }

        public override string ToString()
        {
            string state = IsOnline ? "Online" : "Offline";
            return $"[{nameof(PipeManager)}]({Mode}:{state} - Reading:({ReadingPipeName}); Wrinting:({WritingPipeName}))";
        }

        /// <summary>
        /// Echo client: replaces ReadingStream with a connection to the echo pipe, sends the
        /// handshake's InstanceId as text with no newline, and waits for the reply. The server
        /// echoes that text without a newline too, so ReadLineAsync returns when the server
        /// disconnects after echoing.
        /// </summary>
        public async Task SendEchoMessageAsync(HandshakeMessage message, CancellationToken cancellationToken)
        {
            ReadingStream = new NamedPipeClientStream(LocalComputer, PipeNameHelper.GetEchoServerPipeName(), PipeDirection.InOut, PipeOptions.Asynchronous);

            await ReadingStream.ConnectAsync(cancellationToken);

            await using StreamWriter writer = new(ReadingStream);
            // The reader is disposed first, so it leaves the pipe for the writer to flush and close.
            using StreamReader reader = new(ReadingStream, leaveOpen: true);

            writer.AutoFlush = true;
            await writer.WriteAsync(message.InstanceId);

            await reader.ReadLineAsync(cancellationToken);
        }

        /// <summary>
        /// Each pass creates a new server instance on the echo pipe name and waits for one client.
        /// MaxAllowedServerInstances lets the next instance exist while earlier clients are still
        /// being served.
        /// </summary>
        private async Task ConnectEchoServerAsync(CancellationToken cancellationToken)
        {
            _logger?.LogInformation("ConnectEchoServerAsync starting...");

            while (_isEchoServerRunning)
            {
                NamedPipeServerStream pipeServer = NativeNamedPipe.CreateNamedPipeServerStream(_echoServerPipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeOptions.Asynchronous);
                _logger?.LogInformation("Echo server started.");
                await pipeServer.WaitForConnectionAsync(cancellationToken);
                _logger?.LogInformation("Echo client connected.");
                // Not awaited, so the loop goes straight back to waiting for the next client.
                HandleEchoClientAsync(pipeServer);
            }
        }

        /// <summary>
        /// Serves one echo client: a single read of up to 512 bytes is written back as the same
        /// UTF-8 text, MessageReceived is raised with that text, and the client is disconnected. A
        /// read of 0 bytes means the client closed the pipe, so nothing is echoed or raised.
        /// </summary>
        private async Task HandleEchoClientAsync(NamedPipeServerStream pipeServer)
        {
            try
            {
                await using (pipeServer)
                {
                    Memory<byte> buffer = new Memory<byte>(new byte[EchoServerBufferSize]);
                    
                    int bytesRead = await pipeServer.ReadAsync(buffer);

                    if (bytesRead > 0)
                    {
                        // Decoding and re-encoding returns the same bytes for valid UTF-8. Invalid
                        // sequences, such as a character cut at the 512-byte limit, come back as
                        // replacement characters.
                        string received = Encoding.UTF8.GetString(buffer.Span[..bytesRead]);

                        byte[] responseMessage = Encoding.UTF8.GetBytes(received);
                        
                        await pipeServer.WriteAsync(responseMessage.AsMemory(0, responseMessage.Length));
                        await pipeServer.FlushAsync();
                        
                        MessageReceived?.Invoke(this, new PipeDataEventArgs(received));
                        pipeServer.Disconnect();
                    }
                }
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex, "Connection error: {MessageError}. \nStackTrace: {Stacktrace}", ex.Message, ex.StackTrace);
            }
            finally
            {
                _logger?.LogInformation("Echo client disconnected.");
            }
        }

        /// <summary>
        /// Handshake messages go only to the EchoServerCallback from the options; if none is set,
        /// nothing happens here.
        /// </summary>
        private void HandleHandshakeMessage(IHandshakeMessage message)
        {
            _callbackHandler?.Invoke(message);
        }

        public TimeSpan PingRate { get; }

        public bool PingEnabled { get; }

        /// <summary>
        /// Checks the idle timer every PingRate and sends a ping only when nothing has been read
        /// for longer than PingRate. With PingRate 2 s, steady traffic keeps the timer under 2 s
        /// and no pings go out; after 2 s of silence a ping is sent, and the pong it gets back
        /// restarts the timer. Write failures are logged and the loop goes on; going offline or
        /// passing Timeout ends it with Disconnect.
        /// </summary>
        private async Task StartSendPinging()
        {
            while (IsOnline)
            {
                if (IsTimeoutEnabled && Timer.Elapsed > Timeout)
                {
                    break;
                }

                if (Timer.Elapsed > PingRate)
                {
                    _logger?.LogTrace("Ping sended");

                    try
                    {
                        await WriteToPipeAsync(PingMessage.Default);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "fdsf");
                    }

                }

                await Task.Delay(PingRate);
               
            }

            Disconnect();
        }

        /// <summary>
        /// Registers the ping or pong handler for the current Mode; in First mode it also starts
        /// the ping loop without awaiting it.
        /// </summary>
        private void InitializePinging()
        {
            if (Mode == PipeManagerMode.First)
            {
                Handlers.Add(new PongMessageHandler());
                StartSendPinging();
            }
            else
            {
                Handlers.Add(new PingMessageHandler(_ => WriteToPipeAsync(PongMessage.Default)));
                
            }
        }

        /// <summary>
        /// Blocking send of a data payload that returns its message id. With timeouts on, the
        /// message is tracked before writing, so its acknowledgement can clear it and a missing one
        /// can trip IsTimeouted. Any failure, wrapped by Wait, becomes PipeSendException.
        /// </summary>
        public Guid Send(object sendData)
        {
            DataMessage message = new(sendData);

            if (IsTimeoutEnabled)
                if (!SentMessages.TryAdd(message.Id, new(message.Id, message, Timeout)))
                    throw new InvalidOperationException("Cannot add to concurrent dictionary");

            try
            {
                SendAsync(message).Wait();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error while send");
                throw new PipeSendException("Error while send", ex);
            }

            return message.Id;
        }

        /// <summary>
        /// An IOException from the write becomes PipeSendException. Any other failure, including
        /// the InvalidOperationException from WriteToPipeAsync, is only logged, so the caller sees
        /// success.
        /// </summary>
        public async Task SendAsync(IPipeMessage message)
        {
            try
            {
                await WriteToPipeAsync(message);
            }
            catch (IOException ex)
            {
                _logger?.LogError(ex!, "Error while send");
                throw new PipeSendException("Error while send", ex);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error while send");
            }
        }

        /// <summary>
        /// Registers the monitor under the message id before writing, so a fast completion can
        /// always find it. Waits until IsCompleted finishes or the token cancels, and removes the
        /// monitor either way. The result is the reply's UpdatedMessage cast back to T.
        /// </summary>
        public async Task<T> SendAndWaitAsync<T>(T message, CancellationToken cancellationToken = default!)
            where T : IExecutedMessage
        {
            ExecutedMessageMonitor messageMonitor = new(message.Id);

            ExecutingMessages.TryAdd(messageMonitor.Id, messageMonitor);
            try
            {
                await WriteToPipeAsync(message);

                await messageMonitor.IsCompleted.Task.WaitAsync(cancellationToken);
            }
            finally
            {
                ExecutingMessages.TryRemove(messageMonitor.Id, out _);
            }
            return (T)(object)messageMonitor.ReturnedMessage.UpdatedMessage;
        }

        /// <summary>
        /// Static type list shared by all instances: string plus this library's message and payload
        /// types.
        /// </summary>
        public static readonly Type[] DefaultTypes = new[]
        {
            typeof(string),
            typeof(IPipeMessage),
            typeof(PipeMessage),
            typeof(PingMessage),
            typeof(PongMessage),
            typeof(DataMessage),
            typeof(DataReceivedMessage),
            typeof(CompletedMessage),
            typeof(JsonData),
            typeof(WebHostMessage),
        };
    }
}
