using Activities.Interactive.Properties;
using Splat;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Extensions;

namespace Activities.Interactive;

[LocalizableScreenName(nameof(Resources.MessageBox_ScreenName), typeof(Resources))]
[LocalizableRepresentation(nameof(Resources.MessageBox_Representation), typeof(Resources))]
[LocalizableDescription(nameof(Resources.MessageBox_Description), typeof(Resources))]
[LocalizablePath(nameof(Resources.Interactive_Path), typeof(Resources))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[Image(typeof(MessageBox), "Activities.Interactive.Icons.message_box.svg")]
[PathIndex(150, 10)]
public class MessageBox : Activity
{
    [LocalizableScreenName(nameof(Resources.MessageBox_Message_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.MessageBox_Message_Description), typeof(Resources))]
    [IsRequired]
    public string Message { get; set; }

    [LocalizableScreenName(nameof(Resources.TimeoutSeconds_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.MessageBox_TimeoutSeconds_Description), typeof(Resources))]
    public int TimeoutSeconds { get; set; }

    /// <summary>
    /// Shows the box and returns when it has closed; stopping the script closes it.
    /// </summary>
    public override void Execute(int? optionID)
    {
        Locator.Current.GetRequiredService<IMessage<MessageBox>>().ShowAsync(this, CancellationToken).GetAwaiter().GetResult();
    }
}
