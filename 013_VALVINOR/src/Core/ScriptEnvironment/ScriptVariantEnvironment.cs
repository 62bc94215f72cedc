using VALVINOR.Engine;

namespace VALVINOR.Core.ScriptEnvironment
{
    /// <summary>
    /// Описывает окружения скрипта во время выполнения
    /// </summary>
    public class ScriptVariantEnvironment : IRunModeSetter, IRunModeGetter
    {
        /// <summary>
        /// Отражает состояние выполнения скрипта
        /// </summary>
        public bool IsRun { get; set; }

        /// <summary>
        /// Режим выполнения
        /// </summary>
        public RunMode RunMode { get; set; }
    }
}
