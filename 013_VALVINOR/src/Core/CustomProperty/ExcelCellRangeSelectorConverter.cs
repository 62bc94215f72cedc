using System.ComponentModel;
using System.Globalization;

namespace VALVINOR.Core.CustomProperty;

/// <summary>
/// Converts an ExcelCellRangeSelector to and from its text (for example A1:B2).
/// </summary>
public sealed class ExcelCellRangeSelectorConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string text ? new ExcelCellRangeSelector(text) : base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        return destinationType == typeof(string) && value is ExcelCellRangeSelector selector
            ? (string)selector
            : base.ConvertTo(context, culture, value, destinationType);
    }
}
