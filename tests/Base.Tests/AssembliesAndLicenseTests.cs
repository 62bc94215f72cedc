using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ObsaNex.Assemblies;
using QLicense;
using Xunit;

namespace Base.Tests;

public class AssembliesAndLicenseTests
{
    [Fact]
    public void LoadedAssemblyResolvesDependencyFromItsFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var suffix = Guid.NewGuid().ToString("N");
        var dependency = Emit(folder, "Dep" + suffix, "public static class Dep { public static int Value => 42; }");
        Emit(folder, "Main" + suffix, "public static class Entry { public static int Get() => Dep.Value; }", dependency);

        var assembly = new AssemblyLoadContextService().LoadAssemblyFromFile(Path.Combine(folder, "Main" + suffix + ".dll"));

        Assert.Equal(42, assembly.GetType("Entry")!.GetMethod("Get")!.Invoke(null, null));
    }

    [Fact]
    public void NoLicenceFileGivesEmptyFilesAndAMadeUpOneIsNotVerified()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "license.lic");
        Assert.Equal(LicenseStatus.EmptyFiles, Validate.ValidateLicenseByPath(path).Status);

        File.WriteAllText(path, "<License><StopDate>2099-01-01</StopDate><Signature>AAAA</Signature></License>");
        Assert.NotEqual(LicenseStatus.Verified, Validate.ValidateLicenseByPath(path).Status);
    }

    private static MetadataReference Emit(string folder, string name, string code, MetadataReference? reference = null)
    {
        var references = new List<MetadataReference> { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) };
        if (reference is not null)
        {
            references.Add(reference);
        }

        var path = Path.Combine(folder, name + ".dll");
        var result = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(code) }, references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(path);
        Assert.True(result.Success);
        return MetadataReference.CreateFromFile(path);
    }
}
