using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.ReactiveUI;

using CommandLine;
using CommandLine.Text;

using ObsaNex.Helpers.Extensions;

using PluginInstaller.CommandLine;
using PluginInstaller.InstallableExtension;

using Splat;

namespace PluginInstaller;

/// <summary>
///     Main entrance of the program.
/// </summary>
internal static class Program
{
    /// <summary>
    ///     Application entry point.
    /// </summary>
    /// <param name="args">An array of arguments that are supplied when the program was run.</param>
    /// <returns>An error code that represents the program operation status.</returns>
    [STAThread]
    public static int Main(string[] args)
    {
        // Any argument at all selects console mode. The window opens only for an empty command
        // line.
        if (args.Length != 0)
        {
            return WorkAsConsole(args);
        }

        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    /// <summary>
    ///     Build app builder.
    /// </summary>
    /// <returns>A application builder instance.</returns>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace(LogEventLevel.Warning)
            .UseReactiveUI();

    private static int WorkAsConsole(string[] args)
    {
        var parserResult = new Parser().ParseArguments<RunOptions>(args);
        // Stays null on success, so the exit code is 0 even when an install fails or a type is
        // unsupported.
        var errors = null as IEnumerable<Exception>;
        parserResult
            .WithParsed(options =>
            {
                // Registered here because App.Initialize, which does this for the window, never
                // runs in console mode.
                Locator.CurrentMutable.RegisterProcessFunctions();

                IEnumerable<object> requiredExtensions;
                try
                {
                    // Every name is parsed before any install starts, so one unknown name aborts
                    // the run with exit code 1 and nothing is installed. Case is ignored.
                    requiredExtensions = options.Extensions.Select(extensionName => Enum.Parse(typeof(InstallableExtension.ExtensionTypes), extensionName, ignoreCase: true)).ToArray();
                }
                catch (Exception ex)
                {
                    errors = new[] { ex };
                    return;
                }

                foreach (var extensionType in requiredExtensions)
                {
                    // Installs run one at a time, in argument order. Wait blocks until each one
                    // finishes.
                    InstallExtension((InstallableExtension.ExtensionTypes)extensionType).Wait();
                }
            })
            .WithNotParsed(failures =>
            {
                var sentenceBuilder = SentenceBuilder.Create();

                // Each parse failure becomes one console line in the parser's standard wording.
                errors = failures.Select(sentenceBuilder.FormatError)
                    .Select(messsage => new InvalidOperationException(messsage));
            });

        if (errors != null)
        {
            foreach (var error in errors)
            {
                Console.WriteLine(error.Message);
            }

            return 1;
        }

        return 0;
    }

    private static async Task InstallExtension(InstallableExtension.ExtensionTypes type)
    {
        var provider = InstallableExtension.ExtensionProvider.GetProvider(type);
        // A type without a provider prints a notice, and the remaining types still install.
        if (provider is null)
        {
            Console.WriteLine($"{type} not supported");
            return;
        }

        var result = await provider.TryInstallExtensionAsync().ConfigureAwait(false);
        if (!result.IsInstalled && !string.IsNullOrEmpty(result.Message))
        {
            Console.WriteLine($"Error: {type} {result.Message}");
        }
        else
        {
            Console.WriteLine($"{type} is installed");
        }
    }
}
