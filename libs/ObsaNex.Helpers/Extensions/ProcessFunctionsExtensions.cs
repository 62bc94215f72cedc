using ObsaNex.Helpers.Processes;

using Splat;

namespace ObsaNex.Helpers.Extensions;

/// <summary>
/// Registers the process functions (<see cref="IProcessFunctions"/>) in Splat.
/// </summary>
public static class ProcessFunctionsExtensions
{
    /// <summary>
    /// Registers one <see cref="ProcessFunctions"/> as <see cref="IProcessFunctions"/>.
    /// </summary>
    /// <returns>The resolver, for the next registration.</returns>
    public static IMutableDependencyResolver RegisterProcessFunctions(this IMutableDependencyResolver resolver)
    {
        resolver.RegisterLazySingleton<IProcessFunctions>(() => new ProcessFunctions());
        return resolver;
    }
}
