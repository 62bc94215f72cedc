/*
 * Shared pipeline for the element-based Linux desktop activities. Execute blocks on an async
 * pipeline that first resolves Element for the chosen option and then runs the subclass's
 * ExecuteAsync. Option 0 resolves it by XPath lookup, and option 1 accepts an element the caller
 * supplied. Each stage has its own time limit, and both observe the activity's CancellationToken.
 * Option 0 can leave Element null, so subclasses decide whether to call ThrowIfElementIsNull.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using Activities.Desktop.Linux.Properties;
using VALVINOR;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using Resources = Activities.Desktop.Linux.Properties.Resources;
using DesktopResources = Desktop.Core.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizablePath(nameof(Resources.DesktopBaseActivity_Path), typeof(Resources))]
[VALVINOR.Core.Attributes.Image(typeof(LinuxDesktopBaseActivity), @"Activities.Desktop.Icons.desktop_base.png")]
[PlatformCompatibility(PlatformCompatibilityTypes.Linux)]
public abstract class LinuxDesktopBaseActivity : Activity
{
    private readonly LinuxVisualProvider _visualProvider = new();

    [LocalizableScreenName(nameof(DesktopResources.XPathSearchBaseActivity_XPath_ScreenName), typeof(DesktopResources))]
    [LocalizableDescription(nameof(DesktopResources.XPathSearchBaseActivity_XPath_Description), typeof(DesktopResources))]
    [VisualProvider(typeof(LinuxVisualProvider))]
    [Options(0)]
    [IsRequired(true)]
    public string XPath { get; set; }

    /// <summary>
    /// Seconds allowed for the element lookup; zero or a negative value means no limit.
    /// </summary>
    [LocalizableScreenName(nameof(DesktopResources.XPathSearchBaseActivity_TimeToSearchElement_ScreenName), typeof(DesktopResources))]
    [LocalizableDescription(nameof(DesktopResources.XPathSearchBaseActivity_TimeToSearchElement_Description), typeof(DesktopResources))]
    [Options(0)]
    public int TimeToSearchElement { get; set; } = 30;

    /// <summary>
    /// Seconds allowed for the subclass's ExecuteAsync, not for the lookup; zero or a negative
    /// value means no limit.
    /// </summary>
    [LocalizableScreenName(nameof(DesktopResources.XPathSearchBaseActivity_SearchTimeout_ScreenName), typeof(DesktopResources))]
    [LocalizableDescription(nameof(DesktopResources.XPathSearchBaseActivity_SearchTimeout_Description), typeof(DesktopResources))]
    [Options(0)]
    public int SearchTimeout { get; set; } = 4;

    [LocalizableScreenName(nameof(Resources.GetText_Element_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.GetText_Element_Description), typeof(Resources))]
    [Options(1)]
    [IsRequired(true)]
    public UIElement Element { get; set; }

    public override void Execute(int? optionID)
    {
        ExecutePipelineAsync(optionID).GetAwaiter().GetResult();
    }

    protected abstract Task ExecuteAsync();

    /// <summary>
    /// MemberNotNull tells the compiler that Element is non-null after a normal return, so
    /// subclasses can use it without further null checks.
    /// </summary>
    [MemberNotNull(nameof(Element))]
    protected void ThrowIfElementIsNull()
    {
        if (Element is null)
        {
            throw new ElementNotFoundException(Resources.Exception_ElementNotFound);
        }
    }

    private async Task FindElementByCurrentXPath(int optionId)
    {
        switch (optionId)
        {
            case 0:
                PropertyException.ThrowIfNull(XPath, nameof(XPath));
                var linuxVisualElement = await _visualProvider.GetElementByXPathAsync(XPath).ConfigureAwait(false);
                // The as-cast stores null when nothing usable is returned, and no exception is
                // raised at this point.
                Element = linuxVisualElement as UIElement;
                break;
            case 1:
                // Option 1 performs no lookup and relies on an Element set before execution.
                PropertyException.ThrowIfNull(Element, nameof(Element));
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(optionId), optionId, null);
        }
    }

    private async Task ExecutePipelineAsync(int? optionId)
    {
        // A null option is rejected before any lookup starts.
        ArgumentNullException.ThrowIfNull(optionId);

        try
        {
            // A value of 30 becomes a 30-second limit, and 0 becomes InfiniteTimeSpan, which
            // WaitAsync treats as no timeout.
            var timeToSearchElement = TimeToSearchElement > 0 ? TimeSpan.FromSeconds(TimeToSearchElement) : Timeout.InfiniteTimeSpan;
            var actionTimeout = SearchTimeout > 0 ? TimeSpan.FromSeconds(SearchTimeout) : Timeout.InfiniteTimeSpan;

            // The lookup must finish before ExecuteAsync starts because subclasses read Element.
            // On timeout WaitAsync throws TimeoutException without stopping the underlying task.
            await FindElementByCurrentXPath(optionId.Value).WaitAsync(timeToSearchElement, CancellationToken).ConfigureAwait(false);
            await ExecuteAsync().WaitAsync(actionTimeout, CancellationToken).ConfigureAwait(false);
        }
        catch (EnvironmentNotConfiguredException ex)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, new[] { Resources.Exception_RequiredEnvNotSet }.Concat(ex.NotSetVariables)), ex);
        }
    }
}
