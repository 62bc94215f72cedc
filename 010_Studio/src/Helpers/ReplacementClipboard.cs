/*
 * Acts as an in-process clipboard that keeps data per format in a static dictionary. The single
 * shared instance also mirrors SetDataObjectAsync through a SharedMemoryBuffer and merges what
 * other processes send, but only when the registered listener is a ReplacementClipboardListener.
 * Every change notifies that listener.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Splat;
using Studio.Project.Helpers;
using DataFormats = Avalonia.Input.DataFormats;

namespace Studio.Helpers;

internal sealed class ReplacementClipboard : IStudioClipboard, IDisposable
{
    private static readonly ConcurrentDictionary<string, object> _cache = new();
    private static readonly ReplacementClipboard _generalClipboard = new();
    private readonly SharedMemoryBuffer? _sharedMemoryBuffer;
    private readonly ReplacementClipboardListener? _listener;

    /// <summary>
    /// The only instance is the static field, created when the type initializes. The listener must
    /// already be registered with Locator by then, or shared-memory syncing stays off for the whole
    /// process.
    /// </summary>
    private ReplacementClipboard()
    {
        var listener = Locator.Current.GetService<IClipboardListener>();

        if (listener is ReplacementClipboardListener replacementClipboardListener)
        {
            _listener = replacementClipboardListener;
            _sharedMemoryBuffer = new SharedMemoryBuffer(nameof(ReplacementClipboard));
            _sharedMemoryBuffer.Received += SharedMemoryBuffer_Received;
        }
    }

    /// <summary>
    /// Runs on the buffer's polling task, not the UI thread. Incoming formats overwrite local ones,
    /// while formats the message lacks are left in place.
    /// </summary>
    private void SharedMemoryBuffer_Received(object? sender, SharedMemoryBuffer.SharedDataReceivedEventArgs e)
    {
        foreach (var key in e.Data.Keys)
        {
            _cache[key] = e.Data[key];
        }

        _listener?.NotifyAboutClipboardUpdated();
    }

    public Task<string?> GetTextAsync()
    {
        string? ans = null;

        if (_cache.TryGetValue(DataFormats.Text, out var text) && text is not null)
        {
            ans = (string)text;
        }

        return Task.FromResult(ans);
    }

    public Task SetTextAsync(string? text)
    {
        // Changes only the Text entry and sends nothing to other processes. A null is stored as is
        // and later read back as null.
        _cache[DataFormats.Text] = text!;
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        _cache.Clear();
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task SetDataObjectAsync(IDataObject data)
    {
        foreach (var format in data.GetDataFormats())
        {
            _cache[format] = data.Get(format)!;
        }

        // Only copied steps and script parameters survive the shared-memory trip. Other formats
        // stay local to this process.
        _sharedMemoryBuffer?.Send(data);
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task<string[]> GetFormatsAsync()
    {
        return Task.FromResult(_cache.Keys.ToArray());
    }

    public Task<object?> GetDataAsync(string format)
    {
        _cache.TryGetValue(format, out var data);
        return Task.FromResult(data);
    }

    public static ReplacementClipboard GetReplacementClipboard()
    {
        return _generalClipboard;
    }

    public void Dispose()
    {
        _sharedMemoryBuffer?.Dispose();
    }
}
