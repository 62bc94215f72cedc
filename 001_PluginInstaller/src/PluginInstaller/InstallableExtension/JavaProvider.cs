// Java: installs nothing; reports whether a Java runtime (java on PATH) is present, with the version it prints.
using System.Threading.Tasks;

namespace PluginInstaller.InstallableExtension;

public class JavaProvider : ExtensionProvider
{
    public JavaProvider()
        : base(ExtensionTypes.Java)
    {
    }

    protected override string[] ProgramNames => ["java"];

    public override Task<InstallationResult> TryInstallExtensionAsync() => ReportProgramAsync("-version");
}
