namespace Desktop.InputHooks;

using Desktop.Core.Input;
using Splat;

public static class HookRegistrations
{
    /// <summary>
    /// Registers the global input hook as a lazy singleton; it starts recording on the first
    /// subscription.
    /// </summary>
    public static IMutableDependencyResolver RegisterHookEventListener(this IMutableDependencyResolver resolver)
    {
        if (OperatingSystem.IsLinux())
            resolver.RegisterLazySingleton<IHookEventListener>(() => new XRecordHookEventListener());
        return resolver;
    }
}
