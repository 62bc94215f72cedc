using VALVINOR.Properties;

namespace VALVINOR.Core;

/// <summary>
/// Texts of the built-in activities under the names of their LocalizedStrings keys, which the
/// activity attributes take through nameof.
/// </summary>
internal static class LocalizableHelper
{
    public static string Activities_Assign_Description => LocalizedStrings.Activities_Assign_Description;
    public static string Activities_Assign_Representation => LocalizedStrings.Activities_Assign_Representation;
    public static string Activities_Assign_ScreenName => LocalizedStrings.Activities_Assign_ScreenName;
    public static string Activities_Assign_To_Description => LocalizedStrings.Activities_Assign_To_Description;
    public static string Activities_Assign_To_ScreenName => LocalizedStrings.Activities_Assign_To_ScreenName;
    public static string Activities_Assign_Value_Description => LocalizedStrings.Activities_Assign_Value_Description;
    public static string Activities_Assign_Value_ScreenName => LocalizedStrings.Activities_Assign_Value_ScreenName;
    public static string Activities_BreakLoop_Description => LocalizedStrings.Activities_BreakLoop_Description;
    public static string Activities_BreakLoop_Path => LocalizedStrings.Activities_BreakLoop_Path;
    public static string Activities_BreakLoop_Representation => LocalizedStrings.Activities_BreakLoop_Representation;
    public static string Activities_BreakLoop_ScreenName => LocalizedStrings.Activities_BreakLoop_ScreenName;
    public static string Activities_Case_Description => LocalizedStrings.Activities_Case_Description;
    public static string Activities_Case_Operator_Description => LocalizedStrings.Activities_Case_Operator_Description;
    public static string Activities_Case_Operator_ScreenName => LocalizedStrings.Activities_Case_Operator_ScreenName;
    public static string Activities_Case_Path => LocalizedStrings.Activities_Case_Path;
    public static string Activities_Case_Representation => LocalizedStrings.Activities_Case_Representation;
    public static string Activities_Case_ScreenName => LocalizedStrings.Activities_Case_ScreenName;
    public static string Activities_Case_Value_Description => LocalizedStrings.Activities_Case_Value_Description;
    public static string Activities_Case_Value_ScreenName => LocalizedStrings.Activities_Case_Value_ScreenName;
    public static string Activities_Catch_Exception => LocalizedStrings.Activities_Catch_Exception;
    public static string Activities_Catch_Exception_Description => LocalizedStrings.Activities_Catch_Exception_Description;
    public static string Activities_Catch_Message_Description => LocalizedStrings.Activities_Catch_Message_Description;
    public static string Activities_Catch_Message_ScreenName => LocalizedStrings.Activities_Catch_Message_ScreenName;
    public static string Activities_Catch_Representation => LocalizedStrings.Activities_Catch_Representation;
    public static string Activities_Catch_ScreenName => LocalizedStrings.Activities_Catch_ScreenName;
    public static string Activities_Catch_Source_Description => LocalizedStrings.Activities_Catch_Source_Description;
    public static string Activities_Catch_Source_ScreenName => LocalizedStrings.Activities_Catch_Source_ScreenName;
    public static string Activities_Catch_StackTrace_Description => LocalizedStrings.Activities_Catch_StackTrace_Description;
    public static string Activities_Catch_StackTrace_ScreenName => LocalizedStrings.Activities_Catch_StackTrace_ScreenName;
    public static string Activities_ExecuteScript_Path => LocalizedStrings.Activities_ExecuteScript_Path;
}
