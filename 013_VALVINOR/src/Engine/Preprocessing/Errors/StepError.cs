using VALVINOR.Logic;

namespace VALVINOR.Engine.Preprocessing.Errors
{
    /// <summary>
    /// Error tied to a step; StepPropertyValue narrows it to one property when set.
    /// </summary>
    public class StepError: AbstractScriptError
    {
        /// <summary>
        /// Step which caused the exception
        /// </summary>
        public AbstractStep Step { get; internal set; }

        /// <summary>
        /// StepPropertyValue that causes element exception
        /// </summary>
        public StepPropertyValue StepPropertyValue { get; internal set; }		
    }
}
