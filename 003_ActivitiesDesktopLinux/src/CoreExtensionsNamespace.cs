// WindowShowAndHideActivity imports Activities.Desktop.Linux.Core.Extensions. Nothing of 002 belongs
// there (the X11 extensions it calls are EVVIVIO.X11's), so this empty class only declares the namespace.
namespace Activities.Desktop.Linux.Core.Extensions;

internal static class CoreExtensionsNamespace
{
}
