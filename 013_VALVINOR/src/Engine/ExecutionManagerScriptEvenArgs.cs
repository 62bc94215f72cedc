/*
 * Event data carrying a file path and a Script object, both set once by the constructor and
 * read-only afterwards.
 */
using VALVINOR.Logic;

namespace VALVINOR.Engine;

public class ExecutionManagerScriptEvenArgs : EventArgs
{ 
    public string FilePath
    {
        get; private set;
    }

    public Script Script
    {
        get; private set;
    }


    public ExecutionManagerScriptEvenArgs(string filePath, Script script)
    {
        FilePath = filePath;
        Script = script;
    }
}
