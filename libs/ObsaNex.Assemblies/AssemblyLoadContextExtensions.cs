using System.Reflection;

// In the namespace of AssemblyLoadContext, so callers that import System.Runtime.Loader see it.
namespace System.Runtime.Loader;

public static class AssemblyLoadContextExtensions
{
    /// <summary>
    /// Lets the context resolve a dependency it cannot find from the folder of the given
    /// assembly, so an assembly there is loaded once, from that folder.
    /// </summary>
    public static void AllowResolvingFromAssemblyDirectory(this AssemblyLoadContext context, Assembly assembly)
    {
        var directory = Path.GetDirectoryName(assembly.Location);
        if (string.IsNullOrEmpty(directory))
        {
            return;
        }

        context.Resolving += (ctx, name) =>
        {
            var candidate = Path.Combine(directory, name.Name + ".dll");
            return File.Exists(candidate) ? ctx.LoadFromAssemblyPath(candidate) : null;
        };
    }
}
