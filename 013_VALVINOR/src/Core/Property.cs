using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;

using VALVINOR.Core.Attributes;
using VALVINOR.Recorder;

using CodeContractor.Helpers;

namespace VALVINOR.Core;

/// <summary>
/// Свойство действия
/// </summary>
public class Property
{

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="prop">Информация о свойстве</param>
    /// <param name="defaultValue">
    /// defaultValue должен быть строковым представлением инциилизации пораметра типа prop.
    /// Если defaultValue - строковое представление, тогда строковое представление содержит
    /// только одинарные кавычки ('). Строки с двойными кавычками не поддерживаются.
    /// </param>
    public Property( PropertyInfo prop, object defaultValue )
    {
        // Type must be set before ReadAttr, because the multi-enum picker check inside ReadAttr
        // reads Type to test for a [Flags] enum.
        Type = prop.PropertyType;
        ReadAttr(prop);
        // Runs after ReadAttr, so for HotkeyArguments it overrides any ScreenName or Description
        // attribute, and Description then reduces to the bare "<type>" part.
        if ( prop.PropertyType == typeof(HotkeyArguments) )
        {
            ScreenName              = string.Empty;
            ShortDescription       = string.Empty;
        }

        // DefaultValue is kept as given and DefaultExpression is its text form. A string goes
        // through CodeEditorHelper, any other value uses ToString, and null gives a null
        // DefaultExpression.
        DefaultValue = defaultValue;
        if ( defaultValue is string stringDefaultValue )
        {
            DefaultExpression = CodeEditorHelper.TranslateStringToExpression(stringDefaultValue);
        }
        else
        {
            DefaultExpression = defaultValue?.ToString();
        }
    }

    /// <summary>
    /// Динамический ли тип?
    /// </summary>
    public bool IsDynamicType;

    /// <summary>
    /// Источник типа динамического типа
    /// </summary>
    public string DynamicTypeSource;

    /// <summary>
    /// Тупоимя
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Экранное имя
    /// </summary>
    public string ScreenName { get; private set; }

    /// <summary>
    /// Описание
    /// </summary>
    public string Description =>
        $"<{TypeRepresentation}>" +
        ((string.IsNullOrWhiteSpace(ShortDescription))
            ? null
            : $"- {ShortDescription}");

    /// <summary>
    /// Краткое описание
    /// </summary>
    public string ShortDescription { get; private set; } = string.Empty;

    /// <summary>
    /// Обязательно?
    /// </summary>
    public bool IsRequired { get; private set; }

    /// <summary>
    /// Входной параметр?
    /// Противоположность IsOut.
    /// </summary>
    public bool IsIn => !IsOut;

    /// <summary>
    /// Выходной параметр?
    /// Раньше входные и выходные параметры объединены в одно свойство, если действие работает напрямую
    /// с выходными параметрами, то скрипты которые созданы с более старой версией
    /// будут иметь некорректное поведение из-за выходных данных. Таким образом вводится
    /// новое свойство: IsOut, которое считается выходным параметором, если true, иначе -
    /// входным, и будет работать только в новых скриптах. Для старых скриптов IsOut - false.
    /// </summary>
    public bool IsOut { get; private set; }

    /// <summary>
    /// Только для дочернего элемента
    /// </summary>
    public bool OnlyForChild { get; private set; }

    /// <summary>
    /// Может закрываться по окончании работы действия
    /// </summary>
    public bool IsCanBeClosedAfterWork { get; private set; }

    /// <summary>
    /// Тип
    /// </summary>
    public Type Type { get; private set; }

    /// <summary>
    /// Строковое представление типа
    /// </summary>
    public string TypeRepresentation => Type?.Representation() ?? "";

    /// <summary>
    /// Возможные варианты выбора
    /// </summary>
    public int[] Options { get; private set; } = Array.Empty<int>();

    /// <summary>
    /// Выбор даты и времени
    /// </summary>
    public bool IsDateTimeChooser { get; private set; }

    /// <summary>
    /// Файл или директория?
    /// </summary>
    public bool IsFilePathChooser { get; private set; }

    /// <summary>
    /// Тип выбора: файл или директория?
    /// </summary>
    public Enums.FileType FilePathChooserFileType { get; private set; }

    /// <summary>
    /// Доступные расширения файла
    /// </summary>
    public ImmutableArray<string> FilePathChooserFileExtensions { get; private set; } = ImmutableArray<string>.Empty;

    /// <summary>
    /// Вариант от активности GoToLabel
    /// </summary>
    public bool IsStepIDChooser { get; private set; }

    /// <summary>
    /// Для выбора и ожиданий элементов UI.
    /// </summary>
    [Obsolete("Свойство больше не влияет на логику селектора элемента.")]
    public bool IsUIElementChooser { get; private set; }

    /// <summary>
    /// Выбор только для элемента-окна, но не вложенных элементов.
    /// </summary>
    [Obsolete("Свойство больше не влияет на логику селектора элемента.")]
    public bool IsUIElementChooseOnlyWindow { get; private set; }

    /// <summary>
    /// Для выбора и ожиданий элементов Java.
    /// </summary>
    [Obsolete("Свойство больше не влияет на логику селектора элемента.")]
    public bool IsJavaElementChooser { get; private set; }

    /// <summary>
    /// Для выбора и ожиданий элементов SAP.
    /// </summary>
    [Obsolete("Свойство больше не влияет на логику селектора элемента.")]
    public bool IsSapGuiElementChooser { get; private set; }

    /// <summary>
    /// Для выбора и ожиданий элементов Web.
    /// </summary>
    [Obsolete("Свойство больше не влияет на логику селектора элемента.")]
    public bool IsWebElementChooser { get; private set; }

    /// <summary>
    /// Является ли свойство флажком (тип bool).
    /// </summary>
    public bool IsCheckBox => Type == typeof(bool);

    /// <summary>
    /// Выбор изображения
    /// </summary>
    public bool IsImageChooser { get; private set; }

    /// <summary>
    /// Редактор кода.
    /// </summary>
    public bool IsCodeEditor { get; private set; }

    /// <summary>
    /// Редактор с выпадающим списком, объединяющим опции с enum
    /// </summary>
    public bool IsMultipleEnumOptionsPicker { get; private set; }

    /// <summary>
    /// Тип визуального провайдера, если задан в атрибуте VisualProvider, иначе - по-умолчанию, null
    /// </summary>
    public Type VisualProviderType { get; private set; }

    /// <summary>
    /// Тип конвертера визуального провайдера, если задан в атрибуте VisualProviderConverter, иначе - по-умолчанию, null
    /// </summary>
    public Type VisualProviderConverterType { get; private set; }

    /// <summary>
    /// Значение свойств VisualProviderType и VisualProviderConverterType отличны от нулла или нет?
    /// </summary>
    public bool IsVisualProviderEnabled => VisualProviderType is not null || VisualProviderConverterType is not null;

    /// <summary>
    /// Параметры выбора активного элемента визуальным провайдером IVisualProvider
    /// </summary>
    public Enums.ElementSelectorOptions VisualProviderSelectorOptions { get; private set; }

    /// <summary>
    /// Опции редактора элемента выбора рекордера/пикера
    /// </summary>
    public PropertyPickerOptions PickerOptions { get; private set; }

    /// <summary>
    /// Ссылается на другую активность?
    /// </summary>
    public bool IsLinkSelector { get; private set; }

    /// <summary>
    /// Имя ссылки на другую активность
    /// </summary>
    public string Link { get; private set; }

    /// <summary>
    /// Значение свойства по-умолчанию, перезаписывает значение инциализации свойства в коде
    /// Поддерживает только одинарные кавычки строк (')
    /// Может быть null
    /// </summary>
    public object DefaultValue { get; }
    /// <summary>
    /// Derived once in the constructor from DefaultValue and never updated afterwards.
    /// </summary>
    public string DefaultExpression { get; }

    /// <summary>
    /// Можно перейти на условный блок по этому свойству?
    /// </summary>
    public bool IsGoToTargetSelector { get; private set; }

    /// <summary>
    /// Чтение атрибутов свойства
    /// </summary>
    /// <param name="prop">Свойство</param>
    private void ReadAttr(PropertyInfo prop)
    {
        // Both names start as the member name, so a missing ScreenName attribute, or one whose
        // Value is null, still leaves a usable name.
        Name       = prop.Name;
        ScreenName = prop.Name;

        if (TryGetAttribute(out ScreenName ScreenNameAttr))
        {
            ScreenName = ScreenNameAttr.Value ?? prop.Name;
        }

        // An empty or null attribute value keeps ShortDescription as "". Description also drops
        // the suffix for whitespace, so with TypeRepresentation "int" and ShortDescription
        // "Timeout" it reads "<int>- Timeout", and with "" or " " it reads "<int>".
        if (TryGetAttribute(out Description description))
        {
            if (!string.IsNullOrEmpty(description.Value))
            {
                ShortDescription = description.Value;
            }
        }

        if (TryGetAttribute(out IsRequired isRequired))
        {
            IsRequired = isRequired.Value;
        }

        // Without the attribute IsOut and OnlyForChild stay false, so the property counts as input
        // (IsIn).
        if (TryGetAttribute(out IsOut isOut))
        {
            IsOut             = isOut.Value;
            OnlyForChild      = isOut.OnlyForChild;
        }

        // Without the attribute Options stays an empty array.
        if (TryGetAttribute(out Options options))
        {
            Options = options.Value;
        }

        if (TryGetAttribute(out IsDateTimeChooser isDateTimeChooser))
        {
            IsDateTimeChooser = isDateTimeChooser.Value;
        }

        if (TryGetAttribute(out IsFilePathChooser isFilePathChooser))
        {
            IsFilePathChooser = isFilePathChooser.Value;
            FilePathChooserFileExtensions = isFilePathChooser.FilePathChooserFileExtensions;
            FilePathChooserFileType = isFilePathChooser.Type;
        }

        if (TryGetAttribute(out IsStepIDChooser isStepIDChooser))
        {
            IsStepIDChooser = isStepIDChooser.Value;
        }

        if (TryGetAttribute(out IsImageChooser isImageOpener))
        {
            IsImageChooser = isImageOpener.Value;
        }

        if (TryGetAttribute(out IsCodeEditor isCodeEditor))
        {
            IsCodeEditor = isCodeEditor.Value;
        }

        // A dynamic type needs a source member name. A blank one makes the constructor throw, so
        // no Property is built. When Value is false, DynamicTypeSource stays null.
        if (TryGetAttribute(out IsDynamicType isDynamicType))
        {
            IsDynamicType = isDynamicType.Value;
            if (IsDynamicType)
            {
                DynamicTypeSource = isDynamicType.DynamicTypeSource;
                if (string.IsNullOrWhiteSpace(DynamicTypeSource))
                {
                    throw new Exception("Dynamic type property error");
                }
            }
        }

        // The attribute only takes effect on an enum type marked [Flags]. On any other type it is
        // ignored and IsMultipleEnumOptionsPicker stays false.
        if (TryGetAttribute(out IsMultipleEnumOptionsPickerAttribute isMultipleEnumOptionSelector)
            && Type.IsEnum && Type.CustomAttributes.Any(customAttr => customAttr.AttributeType == typeof(FlagsAttribute))
            )
        {
            IsMultipleEnumOptionsPicker = isMultipleEnumOptionSelector.Value;
        }

        // Both visual provider attributes write VisualProviderSelectorOptions. The converter
        // attribute is read second, so its options win when both are present.
        if (TryGetAttribute(out VisualProviderAttribute visualProvider))
        {
            VisualProviderType      = visualProvider.VisualProviderType;
            VisualProviderSelectorOptions = visualProvider.SelectorOptions;
        }

        if (TryGetAttribute(out VisualProviderConverterAttribute visualProviderConverter))
        {
            VisualProviderConverterType = visualProviderConverter.ConverterType;
            VisualProviderSelectorOptions     = visualProviderConverter.SelectorOptions;
        }

        // The converter attribute takes precedence, and PickerMode is read only when it is absent.
        // With neither, PickerOptions stays null.
        if (TryGetAttribute(out PickerModeConverterAttribute recorderModeConverter))
        {
            PickerOptions = new PropertyPickerOptions
            {
                PickerModeConverterType  = recorderModeConverter.Value,
                RootElementOnly = recorderModeConverter.RootElementOnly
            };
        }
        else if (TryGetAttribute(out PickerModeAttribute recorderMode))
        {
            PickerOptions = new PropertyPickerOptions
            {
                PickerMode      = recorderMode.Value,
                RootElementOnly = recorderMode.RootElementOnly
            };
        }

        if (TryGetAttribute(out IsLinkSelector isLinkSelector))
        {
            IsLinkSelector = isLinkSelector.Value;
            Link           = isLinkSelector.Link;
        }

        if ( TryGetAttribute(out IsGoToTargetSelector isGoToTargetSelector) )
        {
            IsGoToTargetSelector = isGoToTargetSelector.Value;
        }

        if (TryGetAttribute(out IsClosableAfterWork isCanBeClosedAfterWork))
        {
            IsCanBeClosedAfterWork = isCanBeClosedAfterWork.Value;
        }

        // Attribute.GetCustomAttribute also searches inherited declarations and throws
        // AmbiguousMatchException when the same attribute type appears more than once. Absence
        // gives null, which becomes false here.
        bool TryGetAttribute<T>(out T attribute)
            where T : Attribute
        {
            attribute = (T)Attribute.GetCustomAttribute(prop, typeof(T));
            return attribute is not null;
        }
    }
}
