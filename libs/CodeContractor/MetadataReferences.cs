using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;

namespace CodeContractor;

/// <summary>
/// The references user code compiles against: every assembly loaded in the process (the engine,
/// the activity packs and what they use) and the trusted-platform assemblies of the runtime.
/// </summary>
internal static class MetadataReferences
{
    private static readonly ConcurrentDictionary<string, MetadataReference> _byPath = new(StringComparer.Ordinal);

    // The order the assemblies were loaded in: AppDomain.GetAssemblies() loses it once the GC has unloaded a
    // script's collectible context, as the runtime puts the next assembly it loads into the freed slot.
    private static readonly ConditionalWeakTable<Assembly, object> _loadOrder = new();
    private static long _loads;

    static MetadataReferences()
    {
        AppDomain.CurrentDomain.AssemblyLoad += (_, e) => _loadOrder.TryAdd(e.LoadedAssembly, Interlocked.Increment(ref _loads));
        // Those loaded before: no script has been compiled yet, so the list is still in load order.
        var earlier = AppDomain.CurrentDomain.GetAssemblies();
        for (var i = 0; i < earlier.Length; i++)
        {
            _loadOrder.TryAdd(earlier[i], (long)(i - earlier.Length));
        }
    }

    /// <summary>
    /// The loaded assembly of each name that user code compiles and runs against: the last loaded, such as
    /// a package's newer version beside the older one.
    /// </summary>
    public static Dictionary<string, Assembly> Loaded()
    {
        var loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => _loadOrder.TryGetValue(a, out var order) ? (long)order : 0))
        {
            if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) || assembly.GetName().Name is not { } name)
            {
                continue;
            }

            loaded[name] = assembly;
        }

        return loaded;
    }

    public static IReadOnlyList<MetadataReference> Get()
    {
        // Loaded assemblies come first: where the runtime list holds another file of the same
        // name, the loaded one is what runs.
        var paths = Loaded().ToDictionary(p => p.Key, p => p.Value.Location, StringComparer.OrdinalIgnoreCase);

        var trusted = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string ?? string.Empty;
        foreach (var path in trusted.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            paths.TryAdd(Path.GetFileNameWithoutExtension(path), path);
        }

        var references = new List<MetadataReference>(paths.Count);
        foreach (var path in paths.Values)
        {
            if (!File.Exists(path) || !IsManaged(path))
            {
                continue;
            }

            references.Add(_byPath.GetOrAdd(path, p => MetadataReference.CreateFromFile(p)));
        }

        return references;
    }

    private static readonly ConcurrentDictionary<string, bool> _managed = new(StringComparer.Ordinal);

    private static bool IsManaged(string path)
    {
        return _managed.GetOrAdd(path, p =>
        {
            try
            {
                AssemblyName.GetAssemblyName(p);
                return true;
            }
            catch
            {
                return false;
            }
        });
    }
}
