using VALVINOR.Recorder;
using System;

namespace VALVINOR.Core;

/// <summary>
/// Содержит остальные параметры для отображения элемента выбора рекордера/пикера
/// </summary>
public sealed record PropertyPickerOptions
{
    /// <summary>
    /// Перенамеченный режим работы рекордера/пикера
    /// </summary>
    public RecorderOrPickerMode? PickerMode { get; init; }

    /// <summary>
    /// Конвертер маппинга перенамеченного режима работы рекордера/пикера
    /// </summary>
    /// <remarks>
    /// Конвертер должен реализовывать IValueConverter
    /// </remarks> 
    public Type PickerModeConverterType { get; init; }

    /// <summary>
    /// Выбор только корневого элемента
    /// </summary>
    public bool RootElementOnly { get; init; }
}
