using System.Reflection;
using System.Runtime.Loader;
using CodeContractor.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace CodeContractor;

/// <summary>
/// Compiles C# source with Roslyn against the loaded assemblies and creates a class from it.
/// Each compiled assembly goes into its own collectible load context, which the runtime unloads
/// once nothing uses its types any more, and runs against the loaded assemblies it was compiled against.
/// </summary>
public class CSExpressionExecutor
{
    /// <summary>
    /// Compiles code and returns a new instance of the class named className (its full name,
    /// namespace included) made by its parameterless constructor.
    /// </summary>
    /// <exception cref="CompilationException">The code has errors or does not declare the class.</exception>
    public object EvaluateCode(string code, string className)
    {
        var compilation = Compile(code);
        var errors = GetErrors(compilation, className);
        if (errors.Count > 0)
        {
            throw new CompilationException(errors);
        }

        using var stream = new MemoryStream();
        var result = compilation.Emit(stream);
        if (!result.Success)
        {
            throw new CompilationException(ToErrors(result.Diagnostics));
        }

        stream.Position = 0;
        var context = new ScriptContext("CodeContractor." + compilation.AssemblyName, MetadataReferences.Loaded());
        var assembly = context.LoadFromStream(stream);

        return Activator.CreateInstance(assembly.GetType(className, throwOnError: true)!)!;
    }

    /// <summary>
    /// The errors of code, empty when it compiles and declares the class className.
    /// </summary>
    public IReadOnlyCollection<CompilationError> AnalyzeCode(string code, string className)
    {
        return GetErrors(Compile(code), className);
    }

    private static CSharpCompilation Compile(string code)
    {
        var tree = CSharpSyntaxTree.ParseText(code, new CSharpParseOptions(LanguageVersion.Latest));

        return CSharpCompilation.Create(
            "Script_" + Guid.NewGuid().ToString("N"),
            new[] { tree },
            MetadataReferences.Get(),
            new CSharpCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                optimizationLevel: OptimizationLevel.Release,
                nullableContextOptions: NullableContextOptions.Disable));
    }

    private static IReadOnlyCollection<CompilationError> GetErrors(CSharpCompilation compilation, string className)
    {
        var errors = ToErrors(compilation.GetDiagnostics());
        if (errors.Count == 0 && compilation.GetTypeByMetadataName(className) is null)
        {
            errors.Add(new CompilationError("CS0246", $"The class '{className}' is not declared.", 1, 1));
        }

        return errors;
    }

    private static List<CompilationError> ToErrors(IEnumerable<Diagnostic> diagnostics)
    {
        return diagnostics
            .Where(d => d.Severity == DiagnosticSeverity.Error)
            .Select(d =>
            {
                var span = d.Location.GetMappedLineSpan().StartLinePosition;
                return new CompilationError(d.Id, d.GetMessage(), span.Line + 1, span.Character + 1);
            })
            .ToList();
    }

    /// <summary>A compiled assembly's context: the names it asks for resolve to the loaded assemblies it was compiled against.</summary>
    private sealed class ScriptContext(string name, Dictionary<string, Assembly> loaded) : AssemblyLoadContext(name, isCollectible: true)
    {
        protected override Assembly? Load(AssemblyName assemblyName) => loaded.GetValueOrDefault(assemblyName.Name!);
    }
}
