/*
 * Finds a desktop element by its XPath, resolves the X11 window behind it and applies the chosen
 * option to that window: bring it forward, iconify it or maximize it. Execute blocks on
 * ExecuteAsync, which resolves the element through the shared visual provider, asks the element
 * for its window and opens an X display for the window commands. A missing element or window
 * raises a dedicated exception. A missing environment setup is rethrown as
 * InvalidOperationException.
 */
using Activities.Desktop.Linux.Core;
using Activities.Desktop.Linux.Core.Extensions;
using Activities.Desktop.Linux.Core.Exceptions;
using Activities.Desktop.Linux.Properties;
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using EVVIVIO;
using EVVIVIO.X11;
using EVVIVIO.X11.Enums;
using EVVIVIO.X11.SafeHandles;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Versioning;

namespace Activities.Desktop.Linux
{
    [SupportedOSPlatform("linux")]
    [LocalizableScreenName($"{nameof(Resources.Folding_ScreenName)}", typeof(Resources))]
    [LocalizableDescription($"{nameof(Resources.Folding_Description)}", typeof(Resources))]
    [LocalizableOptionList(typeof(Resources),
        nameof(Resources.Folding_Option0),
        nameof(Resources.Folding_Option1),
        nameof(Resources.Folding_Option2))]
    [LocalizableOptionsDescriptions(typeof(Resources),
        nameof(Resources.Folding_Option0_Description),
        nameof(Resources.Folding_Option1_Description),
        nameof(Resources.Folding_Option2_Description))]
    [LocalizablePath($"{nameof(Resources.DesktopBaseActivity_Path)}", typeof(Resources))]
    [PathIndex(50, 10)]
    public class WindowShowAndHideActivity : Activity
    {
        /// <summary>
        /// A single provider instance is reused on every execution to resolve the Element XPath.
        /// </summary>
        private readonly LinuxVisualProvider _visualProvider = new LinuxVisualProvider();

        [LocalizableScreenName($"{nameof(Resources.XPathSearchBaseActivity_XPath_ScreenName)}", typeof(Resources))]
        [LocalizableDescription($"{nameof(Resources.XPathSearchBaseActivity_XPath_Description)}", typeof(Resources))]
        [VisualProvider(typeof(LinuxVisualProvider))]
        [IsRequired]
        public string Element { get; set; }

        /// <summary>
        /// Runs the async work synchronously, so the calling thread waits until every X call has
        /// been issued.
        /// </summary>
        public override void Execute(int? optionID) => ExecuteAsync(optionID).GetAwaiter().GetResult();

        /// <summary>
        /// Only options 0 to 2 have a representation; null or any other value yields an empty
        /// string.
        /// </summary>
        public override string GetRepresentation(int? optionID) => optionID switch
        {
            0 => Resources.Folding_Representation_Option0,
            1 => Resources.Folding_Representation_Option1,
            2 => Resources.Folding_Representation_Option2,
            _ => string.Empty
        };

        private async Task ExecuteAsync(int? optionId)
        {
            PropertyException.ThrowIfNull(Element, nameof(Element));

            try
            {
                // The `as` cast turns a result of another element type into null, so it is
                // reported as not found too.
                LinuxUIElement foundElement = await _visualProvider.GetElementByXPathAsync(Element, CancellationToken).ConfigureAwait(false) as LinuxUIElement;
                if (foundElement is null)
                {
                    throw new ElementNotFoundException(Resources.Exception_ElementNotFound);
                }

                Window? xWindow = await foundElement.GetXWindowAsync().ConfigureAwait(false);
                if(!xWindow.HasValue)
                {
                    throw new XWindowNotFoundException(Resources.Exception_XWindowNotFound);
                }

                using SafeDisplayHandle display = XLib.XOpenDisplay(null);
                Window window = xWindow.Value;

                switch (optionId)
                {
                    // For null or unknown options the element and window are still resolved, but
                    // the window is left unchanged.
                    default: break;

                    case 0: //bring forward
                        // All five data slots are zero, so the message carries no source
                        // indication or timestamp.
                        display.SendClientMessage(window, "_NET_ACTIVE_WINDOW", new long[5]);
                        XLib.XMapRaised(display, window);
                        break;

                    case 1: //hide
                        // The window is iconified relative to screen 0.
                        XLib.XIconifyWindow(display, window, 0);
                        break;

                    //2: maximize
                    case 2:
                        long maxH = (long)XLib.XInternAtom(display, "_NET_WM_STATE_MAXIMIZED_HORZ", false);
                        long maxV = (long)XLib.XInternAtom(display, "_NET_WM_STATE_MAXIMIZED_VERT", false);

                        // In the EWMH standard, action 2 toggles the listed states, so running
                        // this on an already maximized window restores it.
                        display.SendClientMessage(window, "_NET_WM_STATE", new long[5] {
                            2, maxH, maxV, 0, 0 });

                        break;
                }
            }
            catch (EnvironmentNotConfiguredException ex)
            {
                // The message is the resource text followed by each unset variable name, one per
                // line, with the original exception kept as inner.
                throw new InvalidOperationException(string.Join(System.Environment.NewLine, new[] { Resources.Exception_RequiredEnvNotSet }.Concat(ex.NotSetVariables)), ex);
            }
        }
    }
}
