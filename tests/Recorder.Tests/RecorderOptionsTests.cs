using System.Globalization;
using EVVIVIO.Recorder;
using EVVIVIO.Recorder.Options;
using VALVINOR.Recorder;
using Xunit;

namespace Recorder.Tests;

public class RecorderOptionsTests
{
	private readonly RecorderApplicationOptionsJsonSerializer _serializer = new();

	[Fact]
	public void Serialize_ThenDeserialize_GivesTheSameOptions()
	{
		var options = new RecorderApplicationOptions
		{
			StartupAppMode = AppRunMode.Recorder,
			StartupRecorderPickerMode = RecorderOrPickerMode.Web,
			RootElementOnly = true,
			UiCultureOverride = new CultureInfo("de-DE"),
			ScriptVariableNames = ["name", "total"],
			ReverseXPathNodes = true
		};

		var json = _serializer.Serialize(options);
		var read = _serializer.Deserialize(json);

		Assert.Contains("\"startupRecorderPickerMode\":1", json);
		Assert.Equal(AppRunMode.Recorder, read.StartupAppMode);
		Assert.Equal(RecorderOrPickerMode.Web, read.StartupRecorderPickerMode);
		Assert.True(read.RootElementOnly);
		Assert.Equal("de-DE", read.UiCultureOverride?.Name);
		Assert.Equal(["name", "total"], read.ScriptVariableNames);
		Assert.True(read.ReverseXPathNodes);
	}

	[Fact]
	public void Deserialize_RefusesNoneModeUndefinedAppModeAndEmptyInput()
	{
		Assert.ThrowsAny<Exception>(() => _serializer.Deserialize("{\"startupAppMode\":0,\"startupRecorderPickerMode\":0}"));
		Assert.ThrowsAny<Exception>(() => _serializer.Deserialize("{\"startupAppMode\":7,\"startupRecorderPickerMode\":1}"));
		Assert.Throws<ArgumentException>(() => _serializer.Deserialize(""));
		// Unset culture and variables read back as none and empty.
		var read = _serializer.Deserialize("{\"startupAppMode\":0,\"startupRecorderPickerMode\":1}");
		Assert.Null(read.UiCultureOverride);
		Assert.Empty(read.ScriptVariableNames);
	}
}
