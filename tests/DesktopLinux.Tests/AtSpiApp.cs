using System.Diagnostics;

namespace DesktopLinux.Tests;

public sealed partial class AtSpiHost
{
    public const string AppName = "gtk3-widget-factory";

    private Process StartApp(string a11yAddress) => Start(AppName, "", a11yAddress: a11yAddress);
}
