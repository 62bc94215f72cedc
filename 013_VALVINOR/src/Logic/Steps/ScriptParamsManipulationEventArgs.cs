/*
 * Event data naming a script parameter and the name of its property that changed; both fields are
 * set once in the internal constructor.
 */
using System;

namespace VALVINOR.Logic.Steps
{

    // ReSharper disable once MemberCanBeInternal
    public class ScriptParamsManipulationEventArgs : EventArgs
    {
        public readonly Parameter ScriptParameter;
        public readonly string PropertyName;
        internal ScriptParamsManipulationEventArgs(Parameter scriptParameter, string propertyName)
        {
            ScriptParameter = scriptParameter;
            PropertyName = propertyName;
        }


    }
}
