using Avalonia;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace Interactive.Avalonia.Core
{
    /// <summary>
    /// The private application WindowRunner starts when the host has none (a robot or console
    /// process): the Fluent theme, light like the dialogs.
    /// </summary>
    internal class FakeApp : Application
    {
        public override void Initialize()
        {
            RequestedThemeVariant = ThemeVariant.Light;
            Styles.Add(new FluentTheme());
        }
    }
}
