/*
 * Maps enum values to their attribute data, mainly DisplayAttribute names, and back. The
 * non-generic EnumHelper finds a value's field by name and falls back to ToString when the field
 * has no DisplayAttribute. It also assigns a default in place of undefined values. The generic
 * EnumHelper<T> lists a value's enum members and parses names. It resolves display names itself,
 * looking up a resource string when the attribute names a ResourceType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace VALVINOR.Enums
{
    public static class EnumHelper
    {
        /// <summary>
        /// A value that is not a single named member, such as an out-of-range cast or a combination
        /// of flags, has no matching field, so the result is null.
        /// </summary>
        public static T GetAttribute<T>(Enum value) where T : Attribute
        {
            var name = value.ToString();
            var fi = value.GetType().GetField(name);
            if (fi == null)
                return default;
            
            return fi.GetCustomAttribute<T>();;
        }

        /// <summary>
        /// The selector runs only when the attribute exists; otherwise default(TValue) is returned.
        /// </summary>
        public static TValue GetAttributeValue<TAttribute, TValue>(
            Enum value,
            Func<TAttribute, TValue> func)
            where TAttribute : Attribute
        {
            var attribute = GetAttribute<TAttribute>(value);
            return attribute == null ? default : func(attribute);
        }

        /// <summary>
        /// GetName localizes through the attribute's ResourceType when one is set; when no name
        /// results, the member name is used, so the result is never null.
        /// </summary>
        public static string GetDisplayValue(Enum value)
        {
            var attribute = GetAttribute<DisplayAttribute>(value);
            return attribute?.GetName() ?? value.ToString();
        }

        public static string GetDisplayValue<TEnum>(TEnum value)
            where TEnum : Enum
        {
            return GetDisplayValue(value as Enum);
        }

        /// <summary>
        /// Distinct drops repeated names, such as two members sharing one number or one display
        /// name. Any non-enum type throws.
        /// </summary>
        public static string[] GetDisplayValues(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("Type provided must be an Enum.", nameof(enumType));
            return Enum
                .GetValues(enumType)
                .Cast<Enum>()
                .Select((Func<Enum, string>)GetDisplayValue)
                .Distinct()
                .ToArray();
        }

        public static T ConvertFromDisplayValue<T>(string displayValue)
            where T : Enum
        {
            return (T)ConvertFromDisplayValue(displayValue, typeof(T));
        }

        /// <summary>
        /// Returns the first match in GetValues order, which is by numeric value rather than
        /// declaration order.
        /// </summary>
        public static Enum ConvertFromDisplayValue(string displayValue, Type type)
        {
            //Get the list of possibilities
            foreach (Enum e in Enum.GetValues(type))
            {
                if (GetDisplayValue(e) == displayValue)
                    return e;
            }
            
            //If it gets here and a null is given as an argument, try to return the first value of the Enum.
            if (displayValue == null)
            {
                // Display values are never null, so a null argument always falls through here and
                // gets the first value; an enum with no members still throws below.
                foreach (Enum e in Enum.GetValues(type))
                    return e;
            }
            
            //If it gets here, the exception can be returned.
            throw new InvalidOperationException("Sequence contains no matching element.");
        }

        /// <summary>
        /// Example: if value is an undefined integer cast, defaultValue is stored. If defaultValue
        /// is also undefined, the method throws and location keeps its old value.
        /// </summary>
        public static void SetValueOrDefault<T>(ref T location, T value, T defaultValue)
            where T:Enum
        {
            if(Enum.IsDefined(typeof(T), value))
            {
                location = value;
                return;
            }

            if(!Enum.IsDefined(typeof(T), defaultValue))
            {
                throw new InvalidOperationException($"'{defaultValue}' is not defined in '{typeof(T).Name}' enumeration.");
            }

            location = defaultValue;
        }
    }

    /// <summary>
    /// T has no constraint; the members below require T to be the enum type that is parsed.
    /// </summary>
    public static class EnumHelper<T>
    {
        /// <summary>
        /// The argument only supplies the enum type; each public static field is one member, taken
        /// in declaration order.
        /// </summary>
        public static IList<T> GetValues(Enum value)
        {
            var enumValues = new List<T>();

            foreach (FieldInfo fi in value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
                enumValues.Add((T)Enum.Parse(value.GetType(), fi.Name, false));

            return enumValues;
        }

        /// <summary>
        /// Case-insensitive; a name that is no member throws.
        /// </summary>
        public static T Parse(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static IList<string> GetNames(Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public).Select(fi => fi.Name).ToList();
        }

        /// <summary>
        /// Each name is parsed as T, so T must be the argument's enum type.
        /// </summary>
        public static IList<string> GetDisplayValues(Enum value)
        {
            return GetNames(value).Select(obj => GetDisplayValue(Parse(obj))).ToList();
        }

        /// <summary>
        /// Uses the first static ResourceManager property found on the provider and returns its
        /// string for the key, which may be null. The key itself is returned only when the provider
        /// has no such property.
        /// </summary>
        private static string lookupResource(Type resourceManagerProvider, string resourceKey)
        {
            foreach (PropertyInfo staticProperty in resourceManagerProvider.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (staticProperty.PropertyType == typeof(ResourceManager))
                {
                    ResourceManager resourceManager = (ResourceManager)staticProperty.GetValue(null, null);
                    return resourceManager.GetString(resourceKey);
                }
            }

            return resourceKey; // Fallback with the key name
        }

        /// <summary>
        /// The value must be a named member, since GetField otherwise returns null and the call
        /// throws.
        /// </summary>
        public static string GetDisplayValue(T value)
        {
            var attributes = value.GetType().GetField(value.ToString())
               .GetCustomAttributes(typeof(DisplayAttribute), false) as DisplayAttribute[];

            if (attributes == null)
            {
                return string.Empty;
            }

            // With a ResourceType, Name is used as the resource key.
            if (attributes.Length > 0 && attributes[0].ResourceType != null)
            {
                return lookupResource(attributes[0].ResourceType, attributes[0].Name);
            }

            // Without an attribute, the member name is used. With an attribute but no
            // ResourceType, the raw Name is returned, which may be null.
            return attributes.Length == 0 ? value.ToString() : attributes[0].Name;
        }
    }
}
