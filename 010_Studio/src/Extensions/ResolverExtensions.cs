using Splat;

namespace ObsaNex.Extensions;

/// <summary>
/// The resolver look-up the Studio's views import under this namespace; the engine's
/// <see cref="VALVINOR.Extensions.MutableResolverExtensions"/> does the work.
/// </summary>
public static class ResolverExtensions
{
    public static T GetRequiredService<T>(this IReadonlyDependencyResolver resolver) =>
        VALVINOR.Extensions.MutableResolverExtensions.GetRequiredService<T>(resolver);
}
