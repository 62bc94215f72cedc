using Activities.Interactive.Properties;
using VALVINOR.Core.Attributes;

namespace Activities.Interactive;

[LocalizableScreenName(nameof(Resources.MessageBox_ScreenName), typeof(Resources))]
[LocalizableRepresentation(nameof(Resources.MessageBox_Representation), typeof(Resources))]
[LocalizableDescription(nameof(Resources.MessageBox_Description), typeof(Resources))]
[Image(typeof(MessageBox), "Activities.Interactive.Icons.message_box.svg")]
[PathIndex(150, 10)]
public class MessageBox : InteractiveActivity<MessageBox>
{
}
