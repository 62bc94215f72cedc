using VALVINOR.Enums;

namespace UI.Extensions;

/// <summary>
/// The engine's <see cref="EnumHelper"/> display names as extension methods, for the views'
/// enum-to-combo-box bindings.
/// </summary>
public static class EnumExtensions
{
    public static string GetDisplayValue(this Enum value) => EnumHelper.GetDisplayValue(value);

    public static T ConvertFromDisplayValue<T>(this string displayValue)
        where T : Enum => EnumHelper.ConvertFromDisplayValue<T>(displayValue);
}
