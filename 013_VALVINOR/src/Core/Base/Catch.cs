/*
 * Declares a catch activity, hidden from users, that can hold child steps and exposes details of
 * an error as output properties. Execute fills those outputs only when BranchData holds a
 * ScriptExceptionInfo.
 */
using System;
using VALVINOR.Core.Attributes;
using VALVINOR.Engine;
using VALVINOR.Engine.Helper;
using VALVINOR.Core.ScriptEnvironment;
using VALVINOR.Enums;

namespace VALVINOR.Core.Base
{
    [CanHasChilds(true)]
    [NotForUser(true)]
    [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Catch_ScreenName))]
    [LocalizableRepresentation(nameof(Core.LocalizableHelper.Activities_Catch_Representation))]
    [Image(typeof(Catch), "VALVINOR.BaseActivities.Icons.catch.svg")]
    [PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
    public class Catch : Activity
    {
        /// <summary>
        /// Сообщение ошибки
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Catch_Message_ScreenName))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Catch_Message_Description))]
        [IsOut(true)]
        public string Message { get; set; }

        /// <summary>
        /// Трассировка
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Catch_StackTrace_ScreenName))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Catch_StackTrace_Description))]
        [IsOut(true)]
        public string StackTrace { get; set; }

        /// <summary>
        /// Источник ошибки
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Catch_Source_ScreenName))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Catch_Source_Description))]
        [IsOut(true)]
        public string Source { get; set; }

        /// <summary>
        /// Ошибка
        /// </summary>
        [LocalizableScreenName(nameof(Core.LocalizableHelper.Activities_Catch_Exception))]
        [LocalizableDescription(nameof(Core.LocalizableHelper.Activities_Catch_Exception_Description))]
        [IsOut(true)]
        public Exception Exception { get; set; } = default!;

        public override void Execute(int? optionID)
        {
            // If BranchData is anything else, including null, all four outputs keep their previous
            // values. Exception starts as null through default!.
            if (BranchData is ScriptExceptionInfo exception_info)
            {
                Exception = exception_info.Exception;
                // Message comes from the GetFullMessage extension rather than Exception.Message.
                // StackTrace is null for an exception that was never thrown.
                Message = Exception.GetFullMessage();
                StackTrace = Exception.StackTrace;
                // Source is the info object's own ToString, not Exception.Source.
                Source = exception_info.ToString();
            }
        }
    }
}
