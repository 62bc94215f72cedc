using System.Collections.Generic;

namespace VALVINOR.Engine.Helper
{
    /// <summary>
    /// Lookup tables keyed by step ID or name, each holding a pair of ints used to place
    /// compilation errors back in the script.
    /// </summary>
    internal class CompilationCodeInfo
    {
        /// <summary>
        /// ScriptParam column numbers
        /// </summary>
        internal Dictionary<string, (int, int)> ScriptParams = new Dictionary<string, (int, int)>();

        /// <summary>
        /// Steps remapping. ID --> (Line, Column)
        /// </summary>
        internal Dictionary<string, (int, int)> Steps = new Dictionary<string, (int, int)>();

        /// <summary>
        /// Steps remapping key - stephID, value - startIndex;
        /// Each mapping to step.
        /// Property value error positions will be calculated using this offset. 
        /// </summary>
        internal Dictionary<string, (int, int)> Properties = new Dictionary<string, (int, int)>();

        internal Dictionary<string, (int, int)> ScriptVariables = new Dictionary<string, (int, int)>();          		
    }
}
