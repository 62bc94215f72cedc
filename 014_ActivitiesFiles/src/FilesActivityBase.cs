using VALVINOR.Core;

using VALVINOR.Core.Attributes;
using VALVINOR.Enums;

namespace Activities.Files;

[LocalizablePath(nameof(Properties.Resources.FilesActivityBase_Path), typeof(Properties.Resources))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
public abstract class FilesActivityBase : Activity
{
    static FilesActivityBase()
    {
        // ReadFile, WriteFile and the zip steps take code page names (windows-1251, cp866) that
        // .NET serves only through the code pages provider.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    protected FilesActivityBase() { }
}
