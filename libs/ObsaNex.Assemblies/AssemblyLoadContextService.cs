using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Loader;

namespace ObsaNex.Assemblies;

/// <summary>
/// IAssemblyLoadContextService over the default AssemblyLoadContext,
/// so that types of the loaded assemblies are the same types the host sees. Another file of a name loaded here
/// before (another version of a package) goes into a context of its own, as the default context holds one
/// assembly a name.
/// </summary>
public class AssemblyLoadContextService : IAssemblyLoadContextService
{
    private readonly AssemblyLoadContext _context = AssemblyLoadContext.Default;
    private readonly ConcurrentDictionary<string, byte> _directories = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, Assembly> _loaded = new(StringComparer.Ordinal);

    public AssemblyLoadContextService()
    {
        _context.Resolving += (context, name) => FindInDirectories(context, name);
    }

    public Assembly LoadAssemblyFromFile(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var name = AssemblyName.GetAssemblyName(fullPath);

        _directories.TryAdd(Path.GetDirectoryName(fullPath)!, 0);

        if (_loaded.TryGetValue(name.Name!, out var previous))
        {
            return previous.Location == fullPath ? previous : _loaded[name.Name!] = new NewerContext(_loaded).LoadFromAssemblyPath(fullPath);
        }

        var loaded = _context.Assemblies.FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName()));
        return loaded ?? (_loaded[name.Name!] = _context.LoadFromAssemblyPath(fullPath));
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

    /// <summary>The context of a newer file: the names it asks for resolve to the assemblies loaded here last.</summary>
    private sealed class NewerContext(ConcurrentDictionary<string, Assembly> loaded) : AssemblyLoadContext
    {
        protected override Assembly? Load(AssemblyName name) => loaded.GetValueOrDefault(name.Name!);
    }
}
