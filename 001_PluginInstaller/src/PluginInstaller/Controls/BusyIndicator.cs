using System;

namespace PluginInstaller.Controls;

/// <summary>
///     The UI kit's busy indicator (008), with its template.
/// </summary>
public class BusyIndicator : UI.Controls.BusyIndicator
{
    protected override Type StyleKeyOverride => typeof(UI.Controls.BusyIndicator);
}
