namespace Desktop.InputHooks;

using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Desktop.Core.Input;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

/// <summary>
/// A global input hook over the RECORD extension (libXtst): it records the device events of all
/// clients, so it also hears the events that XTEST (xdotool) fakes. The recording runs on its own
/// thread and display connection from the first subscription until <see cref="Dispose"/>.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed unsafe partial class XRecordHookEventListener : IHookEventListener, IDisposable
{
    private const string LibXtst = "libXtst.so.6";
    private const int KeyPress = 2;
    private const int KeyRelease = 3;
    private const int ButtonPress = 4;
    private const int XRecordAllClients = 3;
    private const int XRecordFromServer = 0;
    private const int XRecordStartOfData = 4;
    /// <summary>
    /// X key codes are the Linux input codes plus this offset.
    /// </summary>
    private const int EvdevOffset = 8;

    private readonly Subject<KeyboardHookEvent> _keyDown = new();
    private readonly Subject<KeyboardHookEvent> _keyUp = new();
    private readonly Subject<MouseHookEvent> _mouseDown = new();
    private readonly Lazy<Thread> _thread;
    private SafeDisplayHandle? _control;
    private nuint _context;
    private readonly ManualResetEventSlim _started = new();

    public XRecordHookEventListener()
    {
        _thread = new Lazy<Thread>(() =>
        {
            _control = XLib.XOpenDisplay(null);
            var data = XLib.XOpenDisplay(null);
            if (_control.IsInvalid || data.IsInvalid)
            {
                data.Dispose();
                _control.Dispose();
                throw new InvalidOperationException("Cannot open the X display for the input hook.");
            }

            var range = XRecordAllocRange();
            // device_events (an XRecordRange8 at byte 18 of XRecordRange): KeyPress to ButtonPress.
            ((byte*)range)[18] = KeyPress;
            ((byte*)range)[19] = ButtonPress;
            nuint clients = XRecordAllClients;
            _context = XRecordCreateContext(_control, 0, &clients, 1, &range, 1);
            XFree(range);
            XLib.XSync(_control, false);
            if (_context == 0)
            {
                data.Dispose();
                _control.Dispose();
                throw new InvalidOperationException("The X server has no RECORD extension.");
            }

            var thread = new Thread(() => Record(data)) { IsBackground = true, Name = "XRecord hook" };
            thread.Start();
            _started.Wait();
            return thread;
        });
    }

    public IObservable<KeyboardHookEvent> KeyboardKeyDown => Start(_keyDown);

    public IObservable<KeyboardHookEvent> KeyboardKeyUp => Start(_keyUp);

    public IObservable<MouseHookEvent> MouseDown => Start(_mouseDown);

    public void Dispose()
    {
        if (_control is not null && _context != 0)
        {
            XRecordDisableContext(_control, _context);
            XLib.XSync(_control, false);
        }

        if (_thread.IsValueCreated)
            _thread.Value.Join(TimeSpan.FromSeconds(2));
    }

    /// <summary>
    /// The first subscriber waits until the server has started recording, so no event after the
    /// subscription is missed; without a display or the RECORD extension it gets the error.
    /// </summary>
    private IObservable<T> Start<T>(Subject<T> subject) =>
        Observable.Defer(() =>
        {
            _ = _thread.Value;
            return subject.AsObservable();
        });

    private void Record(SafeDisplayHandle data)
    {
        var handle = GCHandle.Alloc(this);
        try
        {
            XRecordEnableContext(data, _context, &OnIntercept, GCHandle.ToIntPtr(handle));
            XRecordFreeContext(_control!, _context);
        }
        finally
        {
            _started.Set();
            handle.Free();
            data.Dispose();
            _control!.Dispose();
        }
    }

    [UnmanagedCallersOnly]
    private static void OnIntercept(nint closure, XRecordInterceptData* intercept)
    {
        try
        {
            var listener = (XRecordHookEventListener)GCHandle.FromIntPtr(closure).Target!;
            if (intercept->category == XRecordStartOfData)
                listener._started.Set();
            else if (intercept->category == XRecordFromServer && intercept->data_len.Value > 0)
                listener.OnEvent(intercept->data[0] & 0x7f, intercept->data[1]);
        }
        catch
        {
            // An exception must not unwind into Xlib's native frames.
        }
        finally
        {
            XRecordFreeData(intercept);
        }
    }

    private void OnEvent(int type, byte detail)
    {
        switch (type)
        {
            case KeyPress:
                _keyDown.OnNext(new KeyboardHookEvent((EventCode)(detail - EvdevOffset)));
                break;
            case KeyRelease:
                _keyUp.OnNext(new KeyboardHookEvent((EventCode)(detail - EvdevOffset)));
                break;
            case ButtonPress when detail is >= 1 and <= 3:
                _mouseDown.OnNext(new MouseHookEvent(detail switch
                {
                    1 => MouseClickType.Left,
                    2 => MouseClickType.Middle,
                    _ => MouseClickType.Right,
                }));
                break;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XRecordInterceptData
    {
        public CULong id_base;
        public CULong server_time;
        public CULong client_seq;
        public int category;
        public int client_swapped;
        public byte* data;
        public CULong data_len;
    }

    [LibraryImport("libX11.so.6")]
    private static partial int XFree(nint data);

    [LibraryImport(LibXtst)]
    private static partial nint XRecordAllocRange();

    [LibraryImport(LibXtst)]
    private static partial nuint XRecordCreateContext(SafeDisplayHandle display, int datumFlags, nuint* clients, int clientCount, nint* ranges, int rangeCount);

    [LibraryImport(LibXtst)]
    private static partial int XRecordEnableContext(SafeDisplayHandle display, nuint context, delegate* unmanaged<nint, XRecordInterceptData*, void> callback, nint closure);

    [LibraryImport(LibXtst)]
    private static partial int XRecordDisableContext(SafeDisplayHandle display, nuint context);

    [LibraryImport(LibXtst)]
    private static partial int XRecordFreeContext(SafeDisplayHandle display, nuint context);

    [LibraryImport(LibXtst)]
    private static partial void XRecordFreeData(XRecordInterceptData* data);
}
