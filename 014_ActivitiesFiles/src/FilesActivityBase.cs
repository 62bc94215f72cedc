using VALVINOR.Core;

using VALVINOR.Core.Attributes;
using VALVINOR.Enums;

namespace Activities.Files;

[LocalizablePath(nameof(Properties.Resources.FilesActivityBase_Path), typeof(Properties.Resources))]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
public abstract class FilesActivityBase : Activity
{
    protected FilesActivityBase() { }
}
