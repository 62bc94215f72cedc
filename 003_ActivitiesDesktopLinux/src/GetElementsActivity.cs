/*
 * Looks up one or several desktop elements by XPath through its own LinuxVisualProvider and stores
 * them in Element for option 0 or in Elements for option 1. Unlike the element-based activities it
 * derives directly from Activity, so it has no separate element-search limit and passes no
 * cancellation token; SearchTimeout alone bounds the lookup. The async lookups are awaited
 * synchronously inside Execute. A missing-environment error from the provider is rethrown as
 * InvalidOperationException listing the unset variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using Activities.Desktop.Linux.Properties;
using VALVINOR;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VisualProvider;
using Resources = Activities.Desktop.Linux.Properties.Resources;
using DesktopResources = Desktop.Core.Properties.Resources;

namespace Activities.Desktop.Linux;

[SupportedOSPlatform("linux")]
[LocalizablePath(nameof(Resources.DesktopBaseActivity_Path), typeof(Resources))]
[VALVINOR.Core.Attributes.Image(typeof(GetElementsActivity), @"Activities.Desktop.Icons.desktop_base.png")]
[LocalizableScreenName(nameof(Resources.FindDesktopElements_ScreenName), typeof(Resources))]
[LocalizableDescription(nameof(Resources.FindDesktopElements_Description), typeof(Resources))]
[LocalizableOptionList(typeof(Resources), nameof(Resources.FindDesktopElements_Option0), nameof(Resources.FindDesktopElements_Option1))]
[LocalizableOptionsDescriptions(typeof(Resources), nameof(Resources.FindDesktopElements_Option0_Description), nameof(Resources.FindDesktopElements_Option1_Description))]
[PathIndex(50, 30)]
public class GetElementsActivity : Activity
{
    /// <summary>
    /// One provider instance per activity, created with the object and reused for each lookup.
    /// </summary>
    private readonly LinuxVisualProvider _visualProvider = new();

    [LocalizableScreenName(nameof(DesktopResources.XPathSearchBaseActivity_XPath_ScreenName), typeof(DesktopResources))]
    [LocalizableDescription(nameof(DesktopResources.XPathSearchBaseActivity_XPath_Description), typeof(DesktopResources))]
    [VisualProvider(typeof(LinuxVisualProvider))]
    [IsRequired(true)]
    public string XPath { get; set; }

    [LocalizableScreenName(nameof(Resources.FindDesktopElements_SearchTimeout_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.FindDesktopElements_SearchTimeout_Description), typeof(Resources))]
    public int SearchTimeout { get; set; } = 4;

    [LocalizableScreenName(nameof(Resources.FindDesktopElements_Element_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.FindDesktopElements_Element_Description), typeof(Resources))]
    [Options(0)]
    [IsOut(true, false)]
    public UIElement Element { get; set; }

    [LocalizableScreenName(nameof(Resources.FindDesktopElements_Elements_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.FindDesktopElements_Elements_Description), typeof(Resources))]
    [Options(1)]
    [IsOut(true, false)]
    public List<UIElement> Elements { get; set; }

    private TimeSpan Timeout => TimeSpan.FromSeconds(SearchTimeout);

    /// <summary>
    /// Only the chosen option's output is assigned, so the other output keeps whatever value it
    /// already had.
    /// </summary>
    public override void Execute(int? optionID)
    {
        try
        {
            // XPath is checked before the option switch, so option 1 needs it as well.
            PropertyException.ThrowIfNull(XPath, nameof(XPath));

            switch (optionID)
            {
                case 0:
                    Element = GetElementByXpathWithTimeout(XPath).GetAwaiter().GetResult();
                    break;
                case 1:
                    Elements = GetElementsByXpathWithTimeout(XPath).GetAwaiter().GetResult();
                    break;
                // A null optionID also ends up here, because null matches neither case.
                default:
                    throw new ArgumentOutOfRangeException(nameof(optionID), optionID, null);
            }
        }
        catch (EnvironmentNotConfiguredException ex)
        {
            // The message is the localized header followed by one line per unset variable, so two
            // missing variables give three lines.
            throw new InvalidOperationException(string.Join(Environment.NewLine, new[] { Resources.Exception_RequiredEnvNotSet }.Concat(ex.NotSetVariables)), ex);
        }
    }


    public override string GetRepresentation(int? optionID)
    {
        return optionID switch
        {
            0 => Resources.FindDesktopElements_Option0_Representation,
            1 => Resources.FindDesktopElements_Option1_Representation,
            _ => string.Empty
        };
    }

    /// <summary>
    /// WaitAsync makes the await throw TimeoutException after SearchTimeout seconds (4 s by
    /// default), but it does not stop the provider's search. A result that is not a UIElement turns
    /// into null through the as-cast.
    /// </summary>
    private async Task<UIElement?> GetElementByXpathWithTimeout(string xPath)
    {
        var visualResultTask = _visualProvider.GetElementByXPathAsync(xPath);
        if (SearchTimeout > 0)
        {
            visualResultTask = visualResultTask.WaitAsync(Timeout);
        }

        return await visualResultTask.ConfigureAwait(false) as UIElement;
    }

    private async Task<List<UIElement>> GetElementsByXpathWithTimeout(string xPath)
    {
        var visualResultTask = _visualProvider.GetElementsByXPathAsync(xPath);
        if (SearchTimeout > 0)
        {
            visualResultTask = visualResultTask.WaitAsync(Timeout);
        }
        var visualResult = await visualResultTask.ConfigureAwait(false);
        // Cast throws InvalidCastException if any returned item is not a UIElement, while the
        // single-element path yields null in that case.
        return visualResult.Cast<UIElement>().ToList();
    }
}
