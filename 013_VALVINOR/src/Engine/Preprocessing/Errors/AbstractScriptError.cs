using VALVINOR.Core;
using VALVINOR.Logic;

namespace VALVINOR.Engine.Preprocessing.Errors
{
    /// <summary>
    /// Base for all preprocessing errors. Setters are internal, so only this assembly fills the
    /// fields in.
    /// </summary>
    public abstract class AbstractScriptError
    {
        /// <summary>
        /// Script in which calculation error occurred
        /// </summary>
        public Script Script { get; internal set; }
        public string Text { get; internal set; }
        /// <summary>
        /// True if error is compilation error
        /// False if evaluation error occured
        /// </summary>
        public bool IsCompilationError { get; internal set; }
        /// <summary>
        /// Defaults to Error unless the creating code sets another kind.
        /// </summary>
        public ExceptionType ExceptionType { get; internal set; } = ExceptionType.Error;
        public int Line { get; internal set; }
        public int Column { get; internal set; }
    }
}
