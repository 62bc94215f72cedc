using System;
using System.Collections.Generic;

namespace Agent.Core.Robot.SerializationTypes
{
    public class FinishedScriptParameters
    {
        public FinishedScriptParameters(List<ComplexTaskParameters> scriptParameters)
        {
            // A null list is rejected, so the serialized result always contains a ScriptParameters
            // array, possibly empty.
            ScriptParameters = scriptParameters ?? throw new ArgumentNullException(nameof(scriptParameters));
        }

        public List<ComplexTaskParameters> ScriptParameters { get; }
    }
}
