using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using VALVINOR.Enums;

namespace Studio.Converters;

/// <summary>The margin of a save place's text in the template dialog: Master's text follows its status icon.</summary>
public sealed class MarginConverter : IValueConverter
{
    public Thickness Local { get; set; }

    public Thickness Master { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        IsMaster(value) ? Master : Local;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    internal static bool IsMaster(object? value) =>
        value as string == EnumHelper.GetDisplayValue(SavePlaceUserTemplateNew.Master);
}

/// <summary>A save place's icon: for the Master, connected or not (the second value); none for the local folder.</summary>
public sealed class ImageConverter : IMultiValueConverter
{
    public object? Connected { get; set; }

    public object? Disconnected { get; set; }

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        !MarginConverter.IsMaster(values[0]) ? null : values[1] is true ? Connected : Disconnected;
}
