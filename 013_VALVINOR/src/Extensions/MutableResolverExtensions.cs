/*
 * Splat registration helpers for the resolver. The fingerprint and file-system services are lazy
 * singletons created on first request. The feature variants read the flag once, at registration,
 * from the IRpaFeatureManager in Locator.Current. Each resolution then picks the on or off
 * implementation from that captured value, so the manager must already be registered and a later
 * change of the flag has no effect. GetRequiredService turns a missing service into an exception.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using VALVINOR.Engine.Fingerprint;
using CodeContractor.FeatureManagement;
using Newtonsoft.Json.Linq;
using Splat;

namespace VALVINOR.Extensions;

public static class MutableResolverExtensions
{
    public static IMutableDependencyResolver RegisterFingerprint(this IMutableDependencyResolver resolver)
    {
        // The OS check runs inside the factory, so an unsupported platform fails with
        // PlatformNotSupportedException at first resolution, not at registration.
        resolver.RegisterLazySingleton<ISystemFingerprint>(() =>
        {
            if (OperatingSystem.IsWindows())
            {
                return new FingerprintWindows();
            }
            else if (OperatingSystem.IsLinux())
            {
                return new FingerprintLinux();
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        });

        return resolver;
    }

    public static IMutableDependencyResolver RegisterFileSystem(this IMutableDependencyResolver resolver)
    {
        resolver.RegisterLazySingleton<IFileSystem>(() =>
        {
            return new FileSystem();
        });

        return resolver;
    }

    public static IMutableDependencyResolver
    RegisterSingletonWithFeature<T>(this IMutableDependencyResolver resolver, Features feature, Func<T> factoryFeatureOn, Func<T> factoryFeatureOff)
    {
        var isFeatureOn = Locator.Current.GetRequiredService<IRpaFeatureManager>().IsEnabled(feature);

        resolver.RegisterLazySingleton<T>(() =>
        {
            return isFeatureOn ? factoryFeatureOn() : factoryFeatureOff();
        });

        return resolver;
    }

    public static IMutableDependencyResolver
    RegisterWithFeature<T>(this IMutableDependencyResolver resolver, Features feature, Func<T> factoryFeatureOn, Func<T> factoryFeatureOff)
    {
        var isFeatureOn = Locator.Current.GetRequiredService<IRpaFeatureManager>().IsEnabled(feature);

        // Unlike the singleton variant, Register runs the chosen factory on every resolution of T.
        resolver.Register<T>(() =>
        {
            return isFeatureOn ? factoryFeatureOn() : factoryFeatureOff();
        });

        return resolver;
    }

    public static IMutableDependencyResolver
    RegisterSingletonWithFeature<T, TFeatureOn, TFeatureOff>(this IMutableDependencyResolver resolver, Features feature)
    where TFeatureOn : T
    where TFeatureOff : T
    {
        var isFeatureOn = Locator.Current.GetRequiredService<IRpaFeatureManager>().IsEnabled(feature);

        resolver.RegisterLazySingleton<T>(() =>
        {
            // The implementations are resolved from Locator.Current when T is first requested, so
            // TFeatureOn or TFeatureOff must be registered by then, or GetRequiredService throws.
            return isFeatureOn ? Locator.Current.GetRequiredService<TFeatureOn>() : Locator.Current.GetRequiredService<TFeatureOff>();
        });

        return resolver;
    }

    public static IMutableDependencyResolver
    RegisterWithFeature<T, TFeatureOn, TFeatureOff>(this IMutableDependencyResolver resolver, Features feature)
    where TFeatureOn : T
    where TFeatureOff : T
    {
        var isFeatureOn = Locator.Current.GetRequiredService<IRpaFeatureManager>().IsEnabled(feature);

        resolver.Register<T>(() =>
        {
            // Every resolution of T resolves the chosen implementation again, so whether callers
            // share an object depends on how that implementation was registered.
            return isFeatureOn ? Locator.Current.GetRequiredService<TFeatureOn>() : Locator.Current.GetRequiredService<TFeatureOff>();
        });

        return resolver;
    }

    public static T GetRequiredService<T>(this IReadonlyDependencyResolver resolver)
    {
        var service = resolver.GetService<T>();

        // A null result from GetService counts as not registered.
        if (service is not null)
        {
            return service;
        }

        throw new InvalidOperationException($"Service of type {typeof(T)} is not registered.");
    }
}
