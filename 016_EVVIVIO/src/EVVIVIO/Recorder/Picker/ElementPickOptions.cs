using System;
using System.Reactive.Linq;

namespace EVVIVIO.Recorder.Picker;

/// <summary>
/// Element pick options.
/// </summary>
public sealed record ElementPickOptions
{
    /// <summary>
    /// Gets a value indicating whether to include only root element.
    /// </summary>
    public bool RootElementOnly { get; init; }

    /// <summary>
    /// Gets an observable that is signaled when element selection should not be ignored (the default value is <see langword="false"/>).
    /// </summary>
    /// <remarks>
    /// This observable should signal <see langword="false"/> when element selections should be ignored and
    /// <see langword="true"/> when element selection should be enabled.
    /// </remarks>
    public IObservable<bool> IgnoreSelection { get; init; } = _neverIgnoreSelection;

    /// <summary>
    /// Shared default for IgnoreSelection: it emits false once and then completes. Because it is
    /// static, it is set before any instance initializer reads it, even though it is declared
    /// below.
    /// </summary>
    private static readonly IObservable<bool> _neverIgnoreSelection = Observable.Return(false);
}
