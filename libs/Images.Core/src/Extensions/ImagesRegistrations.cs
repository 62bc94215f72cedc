namespace Images.Core.Extensions;

using Splat;

public static class ImagesRegistrations
{
    public static IMutableDependencyResolver RegisterVirtualScreen(this IMutableDependencyResolver resolver)
    {
        if (OperatingSystem.IsLinux())
            resolver.RegisterLazySingleton<IVirtualScreen>(() => new X11VirtualScreen());
        return resolver;
    }

    /// <summary>
    /// No part resolves an image matcher; this keeps the start-up chain of the programs.
    /// </summary>
    public static IMutableDependencyResolver RegisterImageMatcher(this IMutableDependencyResolver resolver) => resolver;
}
