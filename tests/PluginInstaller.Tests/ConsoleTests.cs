using System.Diagnostics;

using Xunit;

namespace PluginInstaller.Tests;

/// <summary>
/// The console mode, run as the program: one line per name, exit 1 and nothing installed on an unknown name.
/// </summary>
public class ConsoleTests
{
    private static (int ExitCode, string[] Lines) Run(FakePrograms fake, params string[] args)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PluginInstaller.dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        start.Environment["HOME"] = fake.Home;
        start.Environment["PATH"] = fake.BinFolder;
        start.Environment.Remove("XDG_CONFIG_HOME");
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void InstallsEachNameInAnyCaseAndExitsZeroEvenWhenOneFails()
    {
        using var fake = new FakePrograms("chromium");

        var (exitCode, lines) = Run(fake, "CHROME", "firefox", "citrixReceiver");

        Assert.Equal(0, exitCode);
        Assert.Equal(["Chrome is installed", "Error: Firefox No firefox / firefox-esr found on this machine.", "CitrixReceiver not supported"], lines);
        Assert.True(File.Exists(Path.Combine(fake.Home, ".config", "chromium", "NativeMessagingHosts", "com.evvivio.webhost.json")));
    }

    [Fact]
    public void UnknownNamePrintsTheParseErrorExitsOneAndInstallsNothing()
    {
        using var fake = new FakePrograms("chromium");

        var (exitCode, lines) = Run(fake, "chrome", "bogus");

        Assert.Equal(1, exitCode);
        Assert.Equal(["Requested value 'bogus' was not found."], lines);
        Assert.False(Directory.Exists(fake.Home));
    }
}
