using Activities.Interactive.Properties;
using VALVINOR.Core.Attributes;

namespace Activities.Interactive;

[LocalizableScreenName(nameof(Resources.InputBox_ScreenName), typeof(Resources))]
[LocalizableRepresentation(nameof(Resources.InputBox_Representation), typeof(Resources))]
[LocalizableDescription(nameof(Resources.InputBox_Description), typeof(Resources))]
[Image(typeof(InputBox), "Activities.Interactive.Icons.input_box.svg")]
[PathIndex(150, 20)]
public class InputBox : InteractiveActivity<InputBox>
{
    [LocalizableScreenName(nameof(Resources.InputBox_CanUserSelectFile_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_CanUserSelectFile_Description), typeof(Resources))]
    public bool CanUserSelectFile { get; set; }

    /// <summary>
    /// The text entered, set by the dialog service; null after Cancel, Escape or the timeout.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.InputBox_InputText_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_InputText_Description), typeof(Resources))]
    [IsOut]
    public string InputText { get; set; }
}
