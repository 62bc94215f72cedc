/*
 * Defines a script activity that copies its Value input into its To output when it runs. The
 * attributes give its localized names, icon, platforms and palette position, and IsDynamicType
 * makes To take its type from whatever Value holds.
 */
using VALVINOR.Core;
using VALVINOR.Core.Attributes;
using VALVINOR.Engine;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Enums;

namespace VALVINOR.Core.Base;

/// <summary>
/// Присваивает указанное значение переменной
/// </summary>
[LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Assign_ScreenName))]
[LocalizableRepresentation(nameof(Core.LocalizableHelper.Activities_Assign_Representation))]
[LocalizablePath(nameof(Core.LocalizableHelper.Activities_ExecuteScript_Path))]
[LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Assign_Description))]
[Image(typeof(Assign), "VALVINOR.BaseActivities.Icons.assign.svg")]
[SuggestedForFileTypes(nameof(Value), new string[] { }, Priority = int.MinValue)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 10)]
public class Assign : Activity
{

    /// <summary>
    /// Значение для сохранения в переменной
    /// </summary>
    [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Assign_Value_ScreenName))]
    [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Assign_Value_Description))]
    public object Value { get; set; }

    /// <summary>
    /// Переменная, куда будет сохранено значение
    /// </summary>
    [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Assign_To_ScreenName))]
    [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Assign_To_Description))]
    [IsDynamicType(nameof(Value))]
    [IsOut(true)]
    public object To { get; set; }

    /// <summary>
    /// Выполнение действия:
    /// - присваивает переменной значение
    /// </summary>
    /// <param name="optionID">Язык разработки</param>
    public override void Execute(int? optionID)
    {
        // This is a plain property copy and optionID is ignored. A reference-type Value is shared
        // rather than cloned, and a value-type Value stays boxed, so To ends up holding the same
        // object as Value.
        To = Value;
    }
}
