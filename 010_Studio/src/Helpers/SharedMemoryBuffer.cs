/*
 * Shares clipboard payloads between Studio processes through a file named from the user and buffer
 * names. The file lives in /dev/shm on Unix or the roaming app-data folder on Windows, guarded by
 * a named mutex. Send turns the supported formats into JSON and rewrites the file. A loop started
 * by the constructor polls the file's write time and, when it grows, reads the data back and
 * raises Received. The sending instance also sees its own write and receives it. Dispose cancels
 * the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Input;
using Studio.Project.Helpers;
using DataFormats = Studio.Project.Helpers.DataFormats;

namespace Studio.Helpers;

internal sealed class SharedMemoryBuffer : IDisposable
{
    /// <summary>
    /// Every buffer name and user shares this one mutex name, so they all contend for a single lock
    /// even though each user has its own file.
    /// </summary>
    private const string MutexName = "E6250EC1-3EA0-4798-A43C-03D54CF90893";
    /// <summary>
    /// Serves as both the delay between polls and the timeout of each lock attempt made while
    /// polling.
    /// </summary>
    private static readonly int _millisecondsBetweenUpdates = 53;
    private static readonly string _linuxPath = "/dev/shm/";
    private static readonly string _windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    private readonly CancellationTokenSource _tokenSource;
    private readonly Mutex _mutex;
    private readonly string _path;

    private CancellationToken CancellationToken => _tokenSource.Token;

    public SharedMemoryBuffer(string bufferPathName)
    {
        if (string.IsNullOrWhiteSpace(bufferPathName))
        {
            throw new ArgumentOutOfRangeException(nameof(bufferPathName));
        }

        _tokenSource = new CancellationTokenSource();

        // Both Linux and macOS report Unix here; any other platform id throws.
        var finalPath = Environment.OSVersion.Platform switch
        {
            PlatformID.Win32NT => _windowsPath,
            PlatformID.Unix => _linuxPath,
            _ => throw new PlatformNotSupportedException(),
        };

        // For example, a user named "user" with buffer name "ReplacementClipboard" gets
        // /dev/shm/userReplacementClipboard on Unix.
        string fileName = Environment.UserName + bufferPathName;
        _path = Path.Combine(finalPath, fileName);
        _mutex = new Mutex(false, MutexName);

        // The loop's task is not awaited. Dispose ends it by cancelling the token, which makes the
        // pending Task.Delay throw.
        _ = Task.Run(MonitorAndReadUpdates);
    }

    public event EventHandler<SharedDataReceivedEventArgs>? Received;

    /// <summary>
    /// Waits for the mutex with no time limit. Only CopyStepFormat values that are
    /// List&lt;string&gt; and ScriptParameters values that are strings are kept, each as a string
    /// list. The file is rewritten even if nothing remains, giving {}.
    /// </summary>
    public void Send(IDataObject data)
    {
        Lock(Timeout.Infinite);

        try
        {
            var representativeData = new Dictionary<string, List<string>>();

            foreach (var format in data.GetDataFormats())
            {
                var value = data.Get(format);

                if (format.Equals(DataFormats.CopyStepFormat))
                {
                    if (value is List<string> list)
                    {
                        representativeData.Add(format, list);
                        continue;
                    }
                }

                if (format.Equals(DataFormats.ScriptParameters))
                {
                    if (value is string str)
                    {
                        representativeData.Add(format, [str]);
                        continue;
                    }
                }
            }

            var jsonString = JsonSerializer.Serialize(representativeData);
            // Rewriting the file advances the write time that every polling instance, this one
            // included, compares against.
            File.WriteAllText(_path, jsonString);
        }
        finally
        {
            _mutex.ReleaseMutex();
        }
    }

    public void Dispose()
    {
        // Cancellation stops the loop at its next check or pending delay.
        _tokenSource.Cancel();
        _tokenSource.Dispose();
        _mutex.Dispose();
    }

    private async Task MonitorAndReadUpdates()
    {
        // The starting time counts as already seen, so earlier data is skipped. The exception is a
        // failed first lock: it leaves MinValue, and the next poll then reads the existing file.
        var lastWriteTime = GetLastWriteTime();

        while (!CancellationToken.IsCancellationRequested)
        {
            var lastWriteTimeTemp = GetLastWriteTime();

            // A failed lock yields DateTime.MinValue, which never exceeds the stored time, so that
            // poll does nothing.
            // A read that can't take the lock leaves the stored time, so the next poll reads the data.
            if (lastWriteTimeTemp > lastWriteTime && Read())
            {
                lastWriteTime = lastWriteTimeTemp;
            }

            await Task.Delay(_millisecondsBetweenUpdates, CancellationToken);
        }
    }

    private bool Read()
    {
        var receivedData = new Dictionary<string, object>();

        if (!Lock(_millisecondsBetweenUpdates))
        {
            return false;
        }

        try
        {
            var jsonString = File.ReadAllText(_path);
            var representativeData = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(jsonString)!;

            // Rebuilds the typed payload: copied steps stay a string list, script parameters go
            // back to their single string, and other keys are skipped.
            foreach (var key in representativeData.Keys)
            {
                if (key.Equals(DataFormats.CopyStepFormat))
                {
                    receivedData.Add(key, representativeData[key]);
                    continue;
                }

                if (key.Equals(DataFormats.ScriptParameters))
                {
                    // First throws on an empty list; Send always writes exactly one element for
                    // this format.
                    receivedData.Add(key, representativeData[key].First());
                }
            }
        }
        finally
        {
            _mutex.ReleaseMutex();
        }

        // Raised after the mutex is released and on the polling task, so handlers never hold the
        // lock that other processes wait for.
        Received?.Invoke(this, new SharedDataReceivedEventArgs(receivedData));
        return true;
    }

    /// <summary>
    /// Reads the time under the mutex so it is not taken in the middle of a write. A missing file
    /// does not throw here; File.GetLastWriteTime returns its fixed early date instead.
    /// </summary>
    private DateTime GetLastWriteTime()
    {
        var dateTime = DateTime.MinValue;

        if (!Lock(_millisecondsBetweenUpdates))
        {
            return dateTime;
        }

        try
        {
            dateTime = File.GetLastWriteTime(_path);
        }
        finally
        {
            _mutex.ReleaseMutex();
        }

        return dateTime;
    }

    /// <summary>
    /// Takes the mutex. A Studio that ended while holding it leaves it abandoned: the wait then takes it all the
    /// same (and throws), so that is taken too rather than ending this instance's polling.
    /// </summary>
    private bool Lock(int millisecondsTimeout)
    {
        try
        {
            return _mutex.WaitOne(millisecondsTimeout);
        }
        catch (AbandonedMutexException)
        {
            return true;
        }
    }

    /// <summary>
    /// Carries the rebuilt payload keyed by format: a List&lt;string&gt; for copied steps or a
    /// single string for script parameters.
    /// </summary>
    [Serializable]
    public sealed class SharedDataReceivedEventArgs : EventArgs
    {
        public SharedDataReceivedEventArgs(Dictionary<string, object> data)
        {
            Data = data;
        }

        public Dictionary<string, object> Data { get; private set; }
    }
}
