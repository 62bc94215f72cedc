using System.Collections.Generic;

using CommandLine;

namespace PluginInstaller.CommandLine;

/// <summary>
///     The console mode's command line: the names of the extensions to install.
/// </summary>
public class RunOptions
{
    /// <summary>
    ///     The extension names (<see cref="InstallableExtension.ExtensionTypes"/>, any case).
    /// </summary>
    [Value(0, MetaName = "extensions", HelpText = "Names of the extensions to install.")]
    public IEnumerable<string> Extensions { get; set; } = [];
}
