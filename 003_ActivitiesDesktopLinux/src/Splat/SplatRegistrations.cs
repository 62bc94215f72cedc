/*
 * Registration helpers in the Splat namespace. Only the RegisterConstant overloads act: they
 * forward an existing instance, with or without a contract name, to Locator.CurrentMutable. The
 * Register and RegisterLazySingleton overloads and SetupIOCInternal have empty bodies, so calling
 * them, or SetupIOC, registers nothing.
 */
using System;
using System.Threading;
using Splat;

namespace Splat
{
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

        public static void RegisterConstant<T>(T instance)
        {
            // A null contract registers the instance under the type alone.
            Locator.CurrentMutable.RegisterConstant<T>(instance, null);
        }

        public static void RegisterConstant<T>(T instance, string contract)
        {
            Locator.CurrentMutable.RegisterConstant<T>(instance, contract);
        }

        public static void SetupIOC()
        {
            // The parameterless overload takes the resolver from Locator.GetLocator instead of
            // requiring one from the caller.
            var resolver = Locator.GetLocator();
            SetupIOCInternal(resolver);
        }

        public static void SetupIOC(IDependencyResolver resolver)
        {
            SetupIOCInternal(resolver);
        }

        private static void SetupIOCInternal(IDependencyResolver resolver)
        {
        }
    }

    /// <summary>
    /// Marker attribute with no data; AttributeUsage limits it to properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class DependencyInjectionPropertyAttribute : Attribute
    {
        public DependencyInjectionPropertyAttribute() { }
    }

    /// <summary>
    /// Marker attribute with no data; AttributeUsage limits it to constructors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    internal class DependencyInjectionConstructorAttribute : Attribute
    {
        public DependencyInjectionConstructorAttribute() { }
    }
}
