using System.Diagnostics;

namespace DesktopLinux.Tests;

public sealed partial class AtSpiHost
{
    public const string AppName = "desktop-fixture";

    private Process StartApp(string a11yAddress) =>
        Start("/usr/bin/python3", Path.Combine(AppContext.BaseDirectory, "fixture_app.py"), a11yAddress: a11yAddress);
}
