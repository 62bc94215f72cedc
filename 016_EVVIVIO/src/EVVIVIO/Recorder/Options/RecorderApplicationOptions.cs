/*
 * Holds the recorder's startup settings as an immutable record. Its two mode properties are
 * checked with FluentAssertions when set, so an undefined run mode, or a picker mode that is
 * undefined or None, fails with an assertion exception. Copies made by with expressions go through
 * the private copy constructor, which reads the backing fields directly and so does not run those
 * checks again.
 */
using VALVINOR.Recorder;
using FluentAssertions;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Recorder.Options;

/// <inheritdoc cref="IRecorderApplicationOptions"/>
public sealed record RecorderApplicationOptions : IRecorderApplicationOptions
{
    private readonly AppRunMode _startupAppRunMode;
    private readonly RecorderOrPickerMode _startupRecorderPickerMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="RecorderApplicationOptions"/> class.
    /// </summary>
    public RecorderApplicationOptions()
    {
        // Starts the picker mode at Web, while StartupAppMode keeps its enum default until it is
        // initialized.
        _startupRecorderPickerMode = RecorderOrPickerMode.Web;
        ScriptVariableNames = Array.Empty<string>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RecorderApplicationOptions"/> class.
    /// </summary>
    /// <param name="original">The original instance.</param>
    [SetsRequiredMembers]
    private RecorderApplicationOptions(RecorderApplicationOptions original)
    {
        _startupAppRunMode = original._startupAppRunMode;
        _startupRecorderPickerMode = original._startupRecorderPickerMode;
        RootElementOnly = original.RootElementOnly;
        UiCultureOverride = original.UiCultureOverride;
        // The list reference is shared between the two records, not copied.
        ScriptVariableNames = original.ScriptVariableNames;
        ReverseXPathNodes = original.ReverseXPathNodes;
    }

    /// <inheritdoc/>
    public required AppRunMode StartupAppMode
    {
        get => _startupAppRunMode;
        init
        {
            value.Should().BeDefined();
            _startupAppRunMode = value;
        }
    }

    /// <inheritdoc/>
    public required RecorderOrPickerMode StartupRecorderPickerMode
    {
        get => _startupRecorderPickerMode;
        init
        {
            // Rejects None as well as undefined values, so a picker mode set through this
            // initializer is always a concrete one.
            value.Should().BeDefined().And.NotBe(RecorderOrPickerMode.None);
            _startupRecorderPickerMode = value;
        }
    }

    /// <inheritdoc/>
    public bool RootElementOnly { get; init; }

    /// <inheritdoc/>
    [JsonConverter(typeof(CultureInfoJsonConverter))]
    public CultureInfo? UiCultureOverride { get; init; }

    /// <inheritdoc/>
    public IReadOnlyList<string> ScriptVariableNames { get; init; }

    /// <inheritdoc/>
    public bool ReverseXPathNodes { get; init; }
}
