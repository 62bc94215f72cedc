/*
 * Relays clipboard changes as an observable: each NotifyAboutClipboardUpdated call pushes one Unit
 * to subscribers. Dispose completes the stream, so later notifications reach no one.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Studio.Project.Helpers;

namespace Studio.Helpers;

internal sealed class ReplacementClipboardListener : IClipboardListener, IDisposable
{
    private readonly ISubject<Unit> _clipboardUpdated;

    public ReplacementClipboardListener()
    {
        _clipboardUpdated = new Subject<Unit>();
        ClipboardUpdated = _clipboardUpdated.AsObservable();
    }

    public IObservable<Unit> ClipboardUpdated { get; }

    public void Dispose()
    {
        _clipboardUpdated.OnCompleted();
    }

    public void NotifyAboutClipboardUpdated()
    {
        _clipboardUpdated.OnNext(Unit.Default);
    }
}
