using VALVINOR.Core;

namespace VALVINOR.Engine.Preprocessing.Errors
{
    /// <summary>
    /// Step error narrowed to one expression argument of that step.
    /// </summary>
    public class ExpressionArgumentsError : StepError
    {
        /// <summary>
        /// Argument that causes the error
        /// </summary>
        public ArgumentItem ExpressionArgument { get; internal set; }

        /// <summary>
        /// True if the error is in the argument name
        /// </summary>
        public bool ErrorInName { get; internal set; }
    }
}
