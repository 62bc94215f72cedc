/*
 * Static registration API whose Register, RegisterLazySingleton and SetupIOC methods all have
 * empty bodies, so calling them at run time changes nothing. Only the RegisterConstant overloads
 * do work, passing the instance, and the contract when one is given, straight to
 * Locator.CurrentMutable.
 */
using Splat;
#pragma warning disable CA1716

namespace Splat;

internal static class SplatRegistrations
{
    public static void Register<TInterface, TConcrete>()
    {
    }

    public static void Register<TInterface, TConcrete>(string contract)
    {
    }

    public static void RegisterLazySingleton<TInterface, TConcrete>()
    {
    }

    public static void RegisterLazySingleton<TInterface, TConcrete>(LazyThreadSafetyMode mode)
    {
    }

    public static void RegisterLazySingleton<TInterface, TConcrete>(string contract)
    {
    }

    public static void RegisterLazySingleton<TInterface, TConcrete>(string contract, LazyThreadSafetyMode mode)
    {
    }

    public static void Register<T>()
    {
    }

    public static void Register<T>(string contract)
    {
    }

    public static void RegisterLazySingleton<T>()
    {
    }

    public static void RegisterLazySingleton<T>(string contract)
    {
    }

    /// <summary>
    /// The instance is registered as given, so every resolve of T returns that same object.
    /// </summary>
    public static void RegisterConstant<T>(T instance) => Locator.CurrentMutable.RegisterConstant(instance);

    public static void RegisterConstant<T>(T instance, string contract) => Locator.CurrentMutable.RegisterConstant(instance, contract);

    /// <summary>
    /// Uses the resolver from Locator.GetLocator(). Both SetupIOC overloads end in the same empty
    /// SetupIOCInternal.
    /// </summary>
    public static void SetupIOC() => SetupIOCInternal(Locator.GetLocator());

    public static void SetupIOC(IDependencyResolver resolver) => SetupIOCInternal(resolver);

    private static void SetupIOCInternal(IDependencyResolver resolver)
    {
    }
}
