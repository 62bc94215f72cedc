using EVVIVIO.Recorder;
using EVVIVIO.Recorder.Picker;
using VALVINOR.Recorder;
using Xunit;

namespace Recorder.Tests;

public class ElementPickerFactoryTests
{
	private sealed class Picker : IElementPicker;

	private static ElementPickerRegistration Register(RecorderOrPickerMode mode, IElementPicker picker) =>
		new(mode, new AbstractFactory<IElementPicker>(() => picker));

	[Fact]
	public void Create_GivesThePickerRegisteredForTheMode_AndRefusesAModeWithNone()
	{
		var web = new Picker();
		var factory = new ElementPickerFactory([Register(RecorderOrPickerMode.Web, web), Register(RecorderOrPickerMode.Web, new Picker())]);

		Assert.Same(web, factory.Create(RecorderOrPickerMode.Web));
		Assert.Equal([RecorderOrPickerMode.Web], factory.GetRegisteredModes());
		Assert.Throws<NotSupportedException>(() => factory.Create(RecorderOrPickerMode.None));
	}
}
