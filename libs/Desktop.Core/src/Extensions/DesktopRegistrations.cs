namespace Desktop.Core.Extensions;

using Desktop.Core.Mouse;
using Desktop.InputHooks;
using Splat;
using XdoLib;

/// <summary>
/// The desktop services the Studio and the Agent register at start, resolved by the desktop
/// activities and the element picker.
/// </summary>
public static class DesktopRegistrations
{
    public static IMutableDependencyResolver RegisterXdo(this IMutableDependencyResolver resolver)
    {
        if (OperatingSystem.IsLinux())
            resolver.RegisterLazySingleton<IXdoFactory>(() => new XdoFactory());
        return resolver;
    }

    /// <summary>
    /// The services of this library that the visual provider takes from the locator when it is
    /// created (the input hook), for a program that does not register them one by one.
    /// </summary>
    public static IMutableDependencyResolver BuildsDesktopSplatRegistrations(this IMutableDependencyResolver resolver) =>
        resolver.RegisterHookEventListener();

    /// <summary>
    /// No part resolves a block-input provider; this keeps the start-up chain of the programs.
    /// </summary>
    public static IMutableDependencyResolver RegisterBlockInputProvider(this IMutableDependencyResolver resolver) => resolver;

    /// <summary>
    /// No part resolves a keyboard emulator; this keeps the start-up chain of the programs.
    /// </summary>
    public static IMutableDependencyResolver RegisterKeyboardEmulator(this IMutableDependencyResolver resolver) => resolver;

    public static IMutableDependencyResolver RegisterMouseEmulator(this IMutableDependencyResolver resolver)
    {
        if (OperatingSystem.IsLinux())
            resolver.RegisterLazySingleton<IMouseEmulator>(() => new XTestMouseEmulator());
        return resolver;
    }
}
