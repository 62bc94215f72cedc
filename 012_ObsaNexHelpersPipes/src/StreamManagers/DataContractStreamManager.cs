using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaNex.Helpers.StreamManagers;

/// <summary>
/// Each message is a 4-byte little-endian length followed by its DataContract XML, written with
/// object as the root and the given known types.
/// </summary>
public sealed class DataContractStreamManager : ITypedStreamManager
{
	private const int LengthSize = sizeof(int);
	private readonly DataContractSerializer _serializer;
	private readonly SemaphoreSlim _writeLock = new(1, 1);
	private Stream _readingStream;
	private Stream _writingStream;
	private Task<dynamic> _pendingRead;

	public DataContractStreamManager(IEnumerable<Type> knownTypes)
	{
		_serializer = new DataContractSerializer(typeof(object), knownTypes);
	}

	public void BindToStreams(Stream readingStream, Stream writingStream)
	{
		// Binding the same reading stream again keeps its unfinished read.
		if (!ReferenceEquals(_readingStream, readingStream))
			_pendingRead = null;

		_readingStream = readingStream;
		_writingStream = writingStream;
	}

	public async Task WriteAsync(object message)
	{
		using var body = new MemoryStream();
		body.Position = LengthSize;
		_serializer.WriteObject(body, message);
		var frame = body.GetBuffer();
		BinaryPrimitives.WriteInt32LittleEndian(frame, (int)body.Length - LengthSize);

		// One frame at a time, so concurrent writers never interleave their bytes.
		await _writeLock.WaitAsync().ConfigureAwait(false);
		try
		{
			await _writingStream.WriteAsync(frame.AsMemory(0, (int)body.Length)).ConfigureAwait(false);
			await _writingStream.FlushAsync().ConfigureAwait(false);
		}
		finally
		{
			_writeLock.Release();
		}
	}

	public Task<dynamic> ReadAsync(Stream data = null!)
	{
		if (data is not null)
			return ReadMessageAsync(data);

		// A caller that gave up waiting gets the same unfinished read again, so two reads never
		// share the stream.
		if (_pendingRead is null || _pendingRead.IsCompleted)
			_pendingRead = ReadMessageAsync(_readingStream);

		return _pendingRead;
	}

	/// <summary>
	/// The end of the stream reads as no message (OperationCanceledException), so the caller's
	/// timeout decides when the other side is gone.
	/// </summary>
	private async Task<dynamic> ReadMessageAsync(Stream stream)
	{
		var length = new byte[LengthSize];
		if (await stream.ReadAtLeastAsync(length, LengthSize, false).ConfigureAwait(false) < LengthSize)
			throw new OperationCanceledException("The pipe was closed by the other side.");

		var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
		if (await stream.ReadAtLeastAsync(body, body.Length, false).ConfigureAwait(false) < body.Length)
			throw new OperationCanceledException("The pipe was closed by the other side.");

		using var bodyStream = new MemoryStream(body);
		return _serializer.ReadObject(bodyStream);
	}
}
