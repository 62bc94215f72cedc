using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Loader;

namespace ObsaNex.Assemblies;

/// <summary>
/// IAssemblyLoadContextService over the default AssemblyLoadContext,
/// so that types of the loaded assemblies are the same types the host sees.
/// </summary>
public class AssemblyLoadContextService : IAssemblyLoadContextService
{
    private readonly AssemblyLoadContext _context = AssemblyLoadContext.Default;
    private readonly ConcurrentDictionary<string, byte> _directories = new(StringComparer.Ordinal);

    public AssemblyLoadContextService()
    {
        _context.Resolving += (context, name) => FindInDirectories(context, name);
    }

    public Assembly LoadAssemblyFromFile(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var name = AssemblyName.GetAssemblyName(fullPath);

        _directories.TryAdd(Path.GetDirectoryName(fullPath)!, 0);

        var loaded = _context.Assemblies.FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName()));
        return loaded ?? _context.LoadFromAssemblyPath(fullPath);
    }

    public Assembly? AssemblyResolver(object? sender, ResolveEventArgs args)
    {
        return FindInDirectories(_context, new AssemblyName(args.Name));
    }

    private Assembly? FindInDirectories(AssemblyLoadContext context, AssemblyName name)
    {
        var loaded = context.Assemblies.FirstOrDefault(a => a.GetName().Name == name.Name);
        if (loaded is not null)
        {
            return loaded;
        }

        foreach (var directory in _directories.Keys)
        {
            var candidate = Path.Combine(directory, name.Name + ".dll");
            if (File.Exists(candidate))
            {
                return context.LoadFromAssemblyPath(candidate);
            }
        }

        return null;
    }
}
