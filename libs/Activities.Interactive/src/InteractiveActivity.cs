using Activities.Interactive.Properties;
using Splat;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Extensions;

namespace Activities.Interactive;

/// <summary>
/// A dialog step: the message and the timeout that both dialogs take. It shows the dialog through
/// the IMessage&lt;T&gt; the host registered and returns when the dialog has closed; stopping the
/// script closes it.
/// </summary>
[LocalizablePath(nameof(Resources.Interactive_Path), typeof(Resources))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
public abstract class InteractiveActivity<T> : Activity
    where T : InteractiveActivity<T>
{
    [LocalizableScreenName(nameof(Resources.Message_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.Message_Description), typeof(Resources))]
    public string Message { get; set; }

    [LocalizableScreenName(nameof(Resources.TimeoutSeconds_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.TimeoutSeconds_Description), typeof(Resources))]
    public int TimeoutSeconds { get; set; }

    public override void Execute(int? optionID)
    {
        Locator.Current.GetRequiredService<IMessage<T>>().ShowAsync((T)this, CancellationToken).GetAwaiter().GetResult();
    }
}
