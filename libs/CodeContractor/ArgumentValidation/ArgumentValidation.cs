// Studio imports this namespace and uses nothing from it; a namespace of a referenced assembly
// exists only through a type declared in it.
namespace CodeContractor.ArgumentValidation;

internal static class NamespaceMarker
{
}
