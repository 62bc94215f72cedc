using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using RoslynCompletionService = Microsoft.CodeAnalysis.Completion.CompletionService;

namespace CodeContractor.Completion;

/// <summary>
/// Editor services over Roslyn: completion and method overloads for a piece of statement code,
/// and the type of a returned expression.
/// </summary>
public class RoslynCompletion
{
    private const string MethodName = "__Run";

    private static readonly Lazy<MefHostServices> _host = new(() => MefHostServices.Create(MefHostServices.DefaultAssemblies));

    /// <summary>
    /// Completion at position in code, which is statements (a method body) using namespaces.
    /// </summary>
    public IEnumerable<CompletionItem> Complete(string code, int position, IEnumerable<string> namespaces)
    {
        return Task.Run(() => CompleteAsync(code, position, namespaces)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// The overloads of the method or constructor whose argument list holds position; empty when
    /// position is in no call or the call cannot be bound.
    /// </summary>
    public async Task<IList<MethodInfoItem>> TryGetMethodInfoAsync(string code, int position, IEnumerable<string> namespaces)
    {
        var (document, offset) = CreateDocument(code, namespaces);
        position += offset;

        var root = await document.GetSyntaxRootAsync().ConfigureAwait(false);
        var model = await document.GetSemanticModelAsync().ConfigureAwait(false);
        if (root is null || model is null || position > root.FullSpan.End)
        {
            return Array.Empty<MethodInfoItem>();
        }

        var argumentList = root.FindToken(Math.Max(position - 1, 0)).Parent?
            .AncestorsAndSelf()
            .OfType<ArgumentListSyntax>()
            .FirstOrDefault(list => list.OpenParenToken.Span.End <= position
                                    && (list.CloseParenToken.IsMissing || position <= list.CloseParenToken.SpanStart));

        IEnumerable<IMethodSymbol> methods = argumentList?.Parent switch
        {
            InvocationExpressionSyntax invocation => model.GetMemberGroup(invocation.Expression).OfType<IMethodSymbol>(),
            BaseObjectCreationExpressionSyntax creation when model.GetTypeInfo(creation).Type is INamedTypeSymbol type
                => type.InstanceConstructors.Where(c => c.DeclaredAccessibility == Accessibility.Public),
            _ => Enumerable.Empty<IMethodSymbol>(),
        };

        return methods.Select(m => (MethodInfoItem)new MethodInfo(
                m.MethodKind == MethodKind.Constructor ? m.ContainingType.Name : m.Name,
                m.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat),
                m.Parameters.Select(p => $"{p.Type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat)} {p.Name}").ToImmutableArray()))
            .ToList();
    }

    /// <summary>
    /// The type of the first returned expression in code (a whole compilation unit); null when
    /// there is none or its type cannot be found among the loaded assemblies.
    /// </summary>
    public Type? GetExpressionType(string code)
    {
        var tree = CSharpSyntaxTree.ParseText(code);
        var compilation = CSharpCompilation.Create("ExpressionType", new[] { tree }, MetadataReferences.Get(),
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

        var expression = tree.GetRoot().DescendantNodes().OfType<ReturnStatementSyntax>().FirstOrDefault()?.Expression;
        if (expression is null)
        {
            return null;
        }

        var type = compilation.GetSemanticModel(tree).GetTypeInfo(expression).Type;
        return type is null ? null : ToRuntimeType(type);
    }

    private async Task<IEnumerable<CompletionItem>> CompleteAsync(string code, int position, IEnumerable<string> namespaces)
    {
        var (document, offset) = CreateDocument(code, namespaces);
        var service = RoslynCompletionService.GetService(document);
        if (service is null)
        {
            return Array.Empty<CompletionItem>();
        }

        var completions = await service.GetCompletionsAsync(document, position + offset).ConfigureAwait(false);

        return completions.ItemsList
            .Select(item => (CompletionItem)new Item(
                item.DisplayText,
                service.GetDescriptionAsync(document, item).ContinueWith(
                    t => t.IsCompletedSuccessfully ? t.Result?.Text : null, TaskScheduler.Default),
                item.Tags))
            .ToList();
    }

    /// <summary>
    /// Puts code into the body of a method of a class, after the usings; offset is how far the
    /// code moved.
    /// </summary>
    private static (Document document, int offset) CreateDocument(string code, IEnumerable<string> namespaces)
    {
        var prefix = string.Concat(namespaces.Select(ns => $"using {ns};\n"))
                     + "public static class __Completion\n{\npublic static void " + MethodName + "()\n{\n";
        var source = prefix + code + "\n}\n}\n";

        var workspace = new AdhocWorkspace(_host.Value);
        var project = workspace.AddProject(ProjectInfo.Create(
            ProjectId.CreateNewId(),
            VersionStamp.Create(),
            "Completion",
            "Completion",
            LanguageNames.CSharp,
            compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary),
            parseOptions: new CSharpParseOptions(LanguageVersion.Latest),
            metadataReferences: MetadataReferences.Get()));

        var document = workspace.AddDocument(project.Id, "Code.cs", SourceText.From(source));
        return (document, prefix.Length);
    }

    private static Type? ToRuntimeType(ITypeSymbol symbol)
    {
        switch (symbol)
        {
            case IArrayTypeSymbol array:
                var element = ToRuntimeType(array.ElementType);
                return element is null ? null : array.Rank == 1 ? element.MakeArrayType() : element.MakeArrayType(array.Rank);

            case INamedTypeSymbol named when named.TypeKind != TypeKind.Error:
                var definition = FindType(GetMetadataName(named.OriginalDefinition), named.ContainingAssembly?.Name);
                var arguments = named.GetAllTypeArguments().Select(ToRuntimeType).ToArray();
                if (definition is null || arguments.Length == 0)
                {
                    return definition;
                }

                return arguments.Any(a => a is null) ? null : definition.MakeGenericType(arguments!);

            default:
                return null;
        }
    }

    private static string GetMetadataName(INamedTypeSymbol type)
    {
        if (type.ContainingType is { } containing)
        {
            return GetMetadataName(containing) + "+" + type.MetadataName;
        }

        var ns = type.ContainingNamespace;
        return ns is null || ns.IsGlobalNamespace ? type.MetadataName : ns.ToDisplayString() + "." + type.MetadataName;
    }

    private static Type? FindType(string metadataName, string? assemblyName)
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

        // Reference facades (System.Runtime) forward to the implementation, so the type is
        // looked up through the named assembly first, then in every loaded one.
        var type = assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName)?.GetType(metadataName)
                   ?? Type.GetType(metadataName);
        if (type is not null)
        {
            return type;
        }

        foreach (var assembly in assemblies)
        {
            if (assembly.GetType(metadataName) is { } found)
            {
                return found;
            }
        }

        return null;
    }

    private sealed record Item(string Text, Task<string?> Description, ImmutableArray<string> Tags) : CompletionItem;

    private sealed record MethodInfo(string Name, string Signature, ImmutableArray<string> Parameters) : MethodInfoItem;
}

internal static class TypeSymbolExtensions
{
    /// <summary>
    /// The type arguments of a type and of the types it is nested in, outermost first, as the
    /// runtime's generic definition takes them.
    /// </summary>
    public static IEnumerable<ITypeSymbol> GetAllTypeArguments(this INamedTypeSymbol type)
    {
        var own = type.TypeArguments;
        return type.ContainingType is { } containing ? containing.GetAllTypeArguments().Concat(own) : own;
    }
}
