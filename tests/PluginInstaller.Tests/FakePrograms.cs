namespace PluginInstaller.Tests;

/// <summary>
/// A home folder and a PATH folder holding stand-in programs (shell scripts) under the names the providers look for.
/// </summary>
internal sealed class FakePrograms : IDisposable
{
    public FakePrograms(params string[] programs)
    {
        Directory.CreateDirectory(BinFolder);
        foreach (var program in programs)
        {
            var path = Path.Combine(BinFolder, program);
            File.WriteAllText(path, $"#!/bin/sh\necho {program} 1.0\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }

    public string Root { get; } = Directory.CreateTempSubdirectory("plugin-installer-").FullName;

    public string Home => Path.Combine(Root, "home");

    public string BinFolder => Path.Combine(Root, "bin");

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
