/*
 * Marker attribute for properties; it holds no data and has no behavior.
 */
using Splat;

namespace Splat;

[AttributeUsage(AttributeTargets.Property)]
internal class DependencyInjectionPropertyAttribute : Attribute
{
}
