using Activities.Interactive.Properties;
using Splat;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Extensions;

namespace Activities.Interactive;

[LocalizableScreenName(nameof(Resources.InputBox_ScreenName), typeof(Resources))]
[LocalizableRepresentation(nameof(Resources.InputBox_Representation), typeof(Resources))]
[LocalizableDescription(nameof(Resources.InputBox_Description), typeof(Resources))]
[LocalizablePath(nameof(Resources.Interactive_Path), typeof(Resources))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[Image(typeof(InputBox), "Activities.Interactive.Icons.input_box.svg")]
[PathIndex(150, 20)]
public class InputBox : Activity
{
    [LocalizableScreenName(nameof(Resources.InputBox_Message_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_Message_Description), typeof(Resources))]
    public string Message { get; set; }

    [LocalizableScreenName(nameof(Resources.TimeoutSeconds_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_TimeoutSeconds_Description), typeof(Resources))]
    public int TimeoutSeconds { get; set; }

    [LocalizableScreenName(nameof(Resources.InputBox_CanUserSelectFile_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_CanUserSelectFile_Description), typeof(Resources))]
    public bool CanUserSelectFile { get; set; }

    /// <summary>
    /// The text entered; null after Cancel, Escape or the timeout.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.InputBox_InputText_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_InputText_Description), typeof(Resources))]
    [IsOut]
    public string InputText { get; set; }

    /// <summary>
    /// Shows the box and returns when it has closed, with InputText set by the dialog service.
    /// </summary>
    public override void Execute(int? optionID)
    {
        Locator.Current.GetRequiredService<IMessage<InputBox>>().ShowAsync(this, CancellationToken).GetAwaiter().GetResult();
    }
}
