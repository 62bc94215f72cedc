/*
 * Connects to a web host over named pipes and exchanges request-reply messages with it.
 * ConnectToWebHostAsync first sends a handshake carrying this instance's id through an echo
 * client, then builds a point-to-point pipe manager named from that id, whose MessageReceived
 * events are pushed into a one-slot channel. Each send method connects on demand, empties the
 * channel, sends, and awaits the next channel item as its reply, keeping callers apart with a
 * semaphore or the _isBusy flag. SendMessageAndWaitAsync can also end with a default {} reply
 * after a timeout, and after a send failure it reconnects under a new id and tries again.
 */
using CodeContractor.FeatureManagement;
using CodeContractor.JsonServices;
using ObsaNex.Helpers.Pipes.Managers;
using ObsaNex.Helpers.Pipes.Managers.Builders;
using ObsaNex.Helpers.Pipes.Managers.Events;
using ObsaNex.Helpers.Pipes.Messages.DataContract;
using ObsaNex.Helpers.Pipes.Options;
using ObsaNex.Helpers.Pipes.Services.Exceptions;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.Pipes.Services;

public class WebHostMessageService : IWebHostMessageService
{
	private const string SpinnerResourceName = "ObsaNex.Helpers.Images.Spinner.gif";
	private const int DefaultTimeoutMilliseconds = 15000;

	/// <summary>
	/// Capacity one with DropNewest: a write into a full channel replaces the waiting item, so
	/// writers never block and the reader gets the latest unread event.
	/// </summary>
	private static readonly BoundedChannelOptions _channelOptions = new(1)
	{
		FullMode = BoundedChannelFullMode.DropNewest,
		SingleReader = true,
		SingleWriter = false,
	};

	/// <summary>
	/// Lets only one SendWebHostMessageAndWaitAsync call at a time run its send-and-read pair.
	/// </summary>
	private readonly SemaphoreSlim _semaphore = new(1, 1);

	private const int ConnectWaitDelayMilliseconds = 100;
	private string _spinnerSourceBase64;
	/// <summary>
	/// Sent in the handshake and used to derive the point-to-point pipe names; replaced with a new
	/// id when a connect starts after an error.
	/// </summary>
	private string _instanceId = GenerateNewId();
	/// <summary>
	/// Volatile so the polling loop in ConnectToWebHostAsync sees status changes made by other
	/// calls.
	/// </summary>
	private volatile WebHostConnectStatus _connectedStatus;
	private volatile bool _isBusy;
	private readonly Channel<PipeDataEventArgs> _receiveChannel = Channel.CreateBounded<PipeDataEventArgs>(_channelOptions);

	private IPipeManager _pipeManager;
	/// <summary>
	/// Loads the embedded GIF on first use and caches it as a base64 data URI; a missing resource
	/// throws WebHostSpinnerException.
	/// </summary>
	public string DefaultSpinner
	{
		get
		{
			if (!string.IsNullOrEmpty(_spinnerSourceBase64))
				return _spinnerSourceBase64;

			using var manifestResourceSream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SpinnerResourceName)
				?? throw new WebHostSpinnerException();

			using var ms = new MemoryStream();
			manifestResourceSream.CopyTo(ms);

			var array = ms.ToArray();
			_spinnerSourceBase64 = $"data:image/gif;base64,{Convert.ToBase64String(array)}";
			return _spinnerSourceBase64;
		}
	}

	/// <summary>
	/// Returns at once when the feature flag is off. Otherwise it waits out a connect already in
	/// progress, returns if connected, and after an error starts over with a fresh instance id.
	/// </summary>
	public async Task ConnectToWebHostAsync()
	{
		if (!RpaFeatureManager.Default.IsEnabled(Features.WebHostConnection))
			return;

		// Polls every 100 ms until the other call's attempt leaves the Connecting state.
		while (_connectedStatus == WebHostConnectStatus.Connecting)
			await Task.Delay(ConnectWaitDelayMilliseconds);

		if (_connectedStatus == WebHostConnectStatus.Connected)
			return;

		if (_connectedStatus == WebHostConnectStatus.Error)
			_instanceId = GenerateNewId();

		_connectedStatus = WebHostConnectStatus.Connecting;
		try
		{
			// The 15 second limit covers only the handshake; ConnectAsync below is not given this
			// token.
			using var timeoutConnectCancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(DefaultTimeoutMilliseconds));

			var client = new PipeManagerBuilder(PipeManagerMode.First)
						 .WithEchoClient()
						 .Build();

			try
			{
				// A disposed-object error from the handshake is ignored, so only an elapsed
				// timeout makes the handshake fail.
				await client.SendEchoMessageAsync(new HandshakeMessage { InstanceId = _instanceId }, timeoutConnectCancellation.Token);
			}
			catch (ObjectDisposedException)
			{
				//Nothing to do
			}

			// Checked after the send, so a handshake that finished or was disposed only after 15
			// seconds still counts as a failure.
			if (timeoutConnectCancellation.IsCancellationRequested)
				throw new WebHostConnectException("Error connecting to webhost.", new TimeoutException());

			_pipeManager = CreatePointToPointPipeManager();

			// The handler is attached before connecting, so the manager's received messages reach
			// the channel from the start.
			_pipeManager.MessageReceived += LocalMessageReceivedHandler;
			await _pipeManager.ConnectAsync();
		}
		catch (Exception ex)
		{
			// Any failure sets Error, so the next call reconnects with a new instance id.
			_connectedStatus = WebHostConnectStatus.Error;
			throw new WebHostConnectException("Connection error.", ex);
		}

		_connectedStatus = WebHostConnectStatus.Connected;
	}

	/// <summary>
	/// Connects if needed, then, holding the semaphore, sends the message and returns the payload
	/// text of the next received event.
	/// </summary>
	public async Task<string> SendWebHostMessageAndWaitAsync(WebHostMessage message, CancellationToken cancellationToken = default)
	{
		await ConnectToWebHostAsync();

		// Still null when the feature flag is off, because ConnectToWebHostAsync then returns
		// without building a manager.
		if (_pipeManager is null)
			throw new InvalidOperationException("Pipe is not connected.");

		await _semaphore.WaitAsync(cancellationToken);
		try
		{
			// Discards an event left from an earlier exchange, so the read below waits for a fresh
			// one.
			ClearChannel();

			await _pipeManager.SendAsync(message);

			// Bounded only by the caller's token; whatever event arrives next completes the read,
			// matched to this message or not.
			var result = await _receiveChannel.Reader.ReadAsync(cancellationToken);
			return GetJsonFromPipeData(result);
		}
		finally
		{
			_semaphore.Release();
		}
	}

	/// <summary>
	/// Works like SendWebHostMessageAndWaitAsync, but wraps the object in a DataMessage and guards
	/// with the _isBusy flag instead of the semaphore.
	/// </summary>
	public async Task<string> SendMessageAndWaitSourceAsync(object message, CancellationToken cancellationToken = default)
	{
		await ConnectToWebHostAsync();

		if (_pipeManager is null)
			throw new InvalidOperationException("Pipe is not connected.");

		// Waits in 50 ms steps while another send is in flight. The flag is tested and taken in
		// one step, and a caller that gives up here leaves the other call's flag alone.
		while (Interlocked.Exchange(ref _isBusy, true))
		{
			// Task.Delay throws when the token is cancelled during the wait, so the check below
			// sees only a cancel that lands just after the delay.
			await Task.Delay(50, cancellationToken);

			if (cancellationToken.IsCancellationRequested)
				return "{}";
		}

		try
		{
			ClearChannel();

			await _pipeManager.SendAsync(new DataMessage(message));

			var result = await _receiveChannel.Reader.ReadAsync(cancellationToken);
			return GetJsonFromPipeData(result);
		}
		finally
		{
			_isBusy = false;
		}
	}


	/// <summary>
	/// Returns the reply as a JsonObject. Unless isInfinite is set, a background task writes a {}
	/// event after 15 seconds, so the read then ends with an empty object.
	/// </summary>
	public async Task<JsonObject> SendMessageAndWaitAsync(object message, CancellationToken cancellationToken = default, bool isInfinite = false)
	{
		await ConnectToWebHostAsync();

		if (_pipeManager is null)
			throw new InvalidOperationException("Pipe is not connected.");

		// A call made while another is in flight returns an empty object at once rather than
		// waiting, and leaves the other call's flag set.
		if (Interlocked.Exchange(ref _isBusy, true))
			return new("{}");

		try
		{
			// Cancelled once a reply is read, which stops the pending timeout write.
			var cts = new CancellationTokenSource();
			try
			{
				ClearChannel();

				if (!isInfinite)
				{
					// Started before sending, so the 15 seconds include the send itself.
					_ = Task.Run(
						async () =>
						{
							await SendDefaultDataToChannelAsync(DefaultTimeoutMilliseconds, cts.Token);
							return;
						},
						cancellationToken);
				}

				await _pipeManager.SendAsync(new DataMessage(message));

				var data = await _receiveChannel.Reader.ReadAsync(cancellationToken);
				
				// Stops the timeout task before it can put a {} event into the channel for a later
				// call.
				cts.Cancel();
				
				return GetJsonObjectFromPipeData(data);
			}
			finally
			{
				cts?.Dispose();
			}
		}
		catch (ObsaNex.Helpers.Pipes.Exceptions.PipeSendException)
		{
			// On a send failure the connection is marked Error and reopened under a new id, and
			// the web host is sent a change:old:new message before the call runs again with the
			// timeout enabled.
			var oldInstance = _instanceId;
			SetErrorConnection();
			await ConnectToWebHostAsync();
			var webHostMessage = new WebHostMessage("change:" + oldInstance + ":" + _instanceId);
			await _pipeManager.SendAsync(webHostMessage);
			// The retry must not find this call still busy.
			_isBusy = false;
			// Recursive retry; a further send failure repeats the reconnect and retry.
			return await SendMessageAndWaitAsync(message, cancellationToken, false);
		}
		finally
		{
			_isBusy = false;
		}
	}

	public string GetInstanceId() => _instanceId;

	/// <summary>
	/// Clears the busy flag directly, letting the next send start even if an earlier one is still
	/// waiting for its reply.
	/// </summary>
	public void ManualReset()
	{
		_isBusy = false;
	}

	/// <summary>
	/// Makes the next ConnectToWebHostAsync call reconnect under a new instance id.
	/// </summary>
	public void SetErrorConnection() => _connectedStatus = WebHostConnectStatus.Error;
	/// <summary>
	/// Forwards each received pipe event into the channel; given the channel's full mode, this
	/// write does not wait for room.
	/// </summary>
	private async void LocalMessageReceivedHandler(object sender, PipeDataEventArgs e)
	{
		await _receiveChannel.Writer.WriteAsync(e);
	}

	/// <summary>
	/// Writes a {} event after the delay unless the token was cancelled by then, so a reply that
	/// arrived first stops the default.
	/// </summary>
	private async Task SendDefaultDataToChannelAsync(int timeout, CancellationToken cancellationToken)
	{
		await Task.Delay(timeout, cancellationToken);

		try
		{
			cancellationToken.ThrowIfCancellationRequested();
			await _receiveChannel.Writer.WriteAsync(GetDefaultDataEvent(), CancellationToken.None);
		}
		catch (OperationCanceledException)
		{
			//Nothing to do
		}
	}

	/// <summary>
	/// Reads without waiting until the channel is empty.
	/// </summary>
	private void ClearChannel()
	{
		while (_receiveChannel.Reader.TryRead(out var _))
		{
			//Nothing to do
		}
	}

	/// <summary>
	/// Builds the long-lived manager for this instance, with pipe names derived from _instanceId,
	/// no timeout, no pings, and a reconnect every second with no try limit.
	/// </summary>
	private IPipeManager CreatePointToPointPipeManager()
	{
		(var readPipeName, var sendPipeName) = Utils.PipeNameHelper.GetPipeNames(_instanceId);
		return new PipeManagerBuilder(PipeManagerMode.First)
			   .WithNames(readPipeName, sendPipeName)
			   .WithoutTimeout()
			   .WithoutPings()
			   .WithReconnection(TimeSpan.FromSeconds(1), PipeReconnectOptions.InfinityNumberOfTries)
			   .Build();
	}

	/// <summary>
	/// Takes the payload text of a DataMessage and trims NUL characters from both ends, so {"a":1}
	/// followed by two NULs becomes {"a":1}; any other message, or a null payload, gives {}.
	/// </summary>
	private static string GetJsonFromPipeData(PipeDataEventArgs args)
		=> (args.PipeData as DataMessage)?.PipeData?.ToString()?.Trim('\0') ?? "{}";

	/// <summary>
	/// Same extraction as GetJsonFromPipeData, wrapped in a JsonObject.
	/// </summary>
	private static JsonObject GetJsonObjectFromPipeData(PipeDataEventArgs args)
		=> new((args.PipeData as DataMessage)?.PipeData?.ToString()?.Trim('\0') ?? "{}");

	/// <summary>
	/// Event written on timeout, carrying the text {}.
	/// </summary>
	private static PipeDataEventArgs GetDefaultDataEvent() => new("{}");

	/// <summary>
	/// Format N gives 32 hex digits with no hyphens.
	/// </summary>
	private static string GenerateNewId() => Guid.NewGuid().ToString("N");
}
