using System.Reflection;

namespace ObsaNex.Assemblies;

/// <summary>
/// Loads plug-in assemblies (activity packs) from files and resolves their dependencies.
/// </summary>
public interface IAssemblyLoadContextService
{
    /// <summary>
    /// Loads the assembly at path; its folder is then searched for the dependencies it asks for.
    /// An assembly of the same name that is already loaded is returned instead of a second copy, unless it was
    /// loaded here from another file (another version of a package): that file is then loaded beside it.
    /// </summary>
    Assembly LoadAssemblyFromFile(string path);

    /// <summary>
    /// Handler for AppDomain.AssemblyResolve: finds a requested assembly in the folders of the
    /// assemblies loaded through this service.
    /// </summary>
    Assembly? AssemblyResolver(object? sender, ResolveEventArgs args);
}
