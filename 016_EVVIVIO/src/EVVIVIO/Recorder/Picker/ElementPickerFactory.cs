/*
 * Maps each picker mode to a single registration and builds pickers on demand through that
 * registration's factory. The registrations sequence is enumerated only the first time modes are
 * listed or a picker is created. Asking for a mode with no registration raises
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVINOR.Recorder;

namespace EVVIVIO.Recorder.Picker;

/// <inheritdoc cref="IElementPickerFactory" />
public sealed class ElementPickerFactory : IElementPickerFactory
{
    private readonly Lazy<Dictionary<RecorderOrPickerMode, ElementPickerRegistration>> _registrationsLazy;

    /// <summary>
    /// Initializes a new instance of the <see cref="ElementPickerFactory"/> class.
    /// </summary>
    /// <param name="registrations">The factory registrations.</param>
    /// <exception cref="System.ArgumentNullException">registrations.</exception>
    public ElementPickerFactory(IEnumerable<ElementPickerRegistration> registrations)
    {
        ArgumentNullException.ThrowIfNull(registrations);
        // DistinctBy keeps the first registration for each mode, so with two Web registrations A
        // then B only A is used, and ToDictionary never sees a duplicate key.
        _registrationsLazy = new Lazy<Dictionary<RecorderOrPickerMode, ElementPickerRegistration>>(() => registrations
            .DistinctBy(static x => x.PickerMode)
            .ToDictionary(static x => x.PickerMode, static x => x));
    }

    private Dictionary<RecorderOrPickerMode, ElementPickerRegistration> Registrations => _registrationsLazy.Value;

    /// <inheritdoc/>
    public IEnumerable<RecorderOrPickerMode> GetRegisteredModes() => Registrations.Keys;

    /// <inheritdoc/>
    public IElementPicker Create(RecorderOrPickerMode pickerMode) =>
        !Registrations.TryGetValue(pickerMode, out var registration)
            ? throw new NotSupportedException($"The {pickerMode} mode is not supported.")
            : registration.Factory.Create();
}
