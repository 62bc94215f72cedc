using ObsaNex.Assemblies;
using Splat;
using Studio.Helpers;
using Studio.Notifications;
using Studio.Notifications.Handlers;
using Studio.Project;
using Studio.Project.Helpers;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;

namespace Studio;

/// <summary>
/// The Studio's own service registrations, called by App.
/// </summary>
internal static class StudioRegistrations
{
    public static IMutableDependencyResolver RegisterScriptVisualStateManager(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IScriptVisualStateManager>(() => new ScriptVisualStateManager());

    public static IMutableDependencyResolver RegisterStudioPlatformOptions(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IStudioPlatformOptions>(() => new StudioPlatformOptions());

    public static IMutableDependencyResolver RegisterNotificationManager(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IStudioNotificationManager>(() => new StudioNotificationManager());

    public static IMutableDependencyResolver RegisterNotificationHandlerContainer(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IStudioNotificationHandlerContainer>(() => new StudioNotificationHandlerContainer());

    public static IMutableDependencyResolver RegisterSolutionGenerator(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<ISolutionGenerator>(() => new SolutionGenerator());

    public static IMutableDependencyResolver RegisterLayoutSerializer(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<ILayoutSerializer>(() => new LayoutSerializer());

    /// <summary>
    /// On Linux the replacement clipboard tells of its changes through this listener.
    /// </summary>
    public static IMutableDependencyResolver RegisterClipboardListener(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IClipboardListener>(() => new ReplacementClipboardListener());

    // The source generator of Splat's DI (not served) wrote these from the SplatRegistrations calls of the
    // view models and services; the areas that hold such calls bring their registrations here.

    /// <summary>
    /// The engine loads activity packs through the assembly-load service (App hooks its resolver).
    /// </summary>
    public static IMutableDependencyResolver SplatRegistrationsServices(this IMutableDependencyResolver resolver) =>
        resolver.RegisterLazySingletonAnd<IAssemblyLoadContextService>(() => new AssemblyLoadContextService());

    public static IMutableDependencyResolver SplatRegistrationsViewModels(this IMutableDependencyResolver resolver)
    {
        // Dialogs that DialogInteractions.ShowDialogInteraction opens by type: a new window each time.
        resolver.Register(() => new Studio.Views.SettingsScreen.WebDriverManagerWindow());
        resolver.Register(() => new Studio.ViewModels.ProjectScreen.Tools.DependencyManager.DependencyManagerViewModel(
            Studio.MasterServer.UserConnection.Instance, string.Empty));
        resolver.Register(() => new Studio.ViewModels.ProjectScreen.Tools.DependencyManager.NugetManagerViewModel());
        return resolver;
    }

    public static IMutableDependencyResolver BuildsSplatRegistrations(this IMutableDependencyResolver resolver) => resolver;
}
