/*
 * Marker attribute for constructors; it holds no data and has no behavior.
 */
using Splat;

namespace Splat;

[AttributeUsage(AttributeTargets.Constructor)]
internal class DependencyInjectionConstructorAttribute : Attribute
{
}
