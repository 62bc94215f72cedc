/*
 * Abstract base for activities whose children must be ExecuteScript activities, displayed as a
 * tree. Execute performs nothing, and Next returns Next.
 */
using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// Execute scripts class
    /// </summary>
    [Image(typeof(ExecuteScriptsInParallelActivity), "VALVINOR.BaseActivities.Icons.execute_script.svg")]
    [LocalizablePath(nameof(LocalizedStrings.Activities_Base), typeof(LocalizedStrings))]
    [CanHasChilds(typeof(ExecuteScript))]
    [DisplayAsTree]
    public abstract class ExecuteScriptsInParallelBase : Activity
    {
        /// <summary>
        /// Run Activity
        /// </summary>
        public override void Execute(int? optionID)
        {

        }

        /// <summary>
        /// Never jump to child
        /// </summary>
        public override ControlAction Next()
        {
            // Returned unconditionally, so no property of a derived class changes where control
            // goes after this activity.
            return ControlAction.Next;
        }
    }
}
