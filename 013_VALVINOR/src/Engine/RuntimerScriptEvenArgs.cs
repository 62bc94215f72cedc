/*
 * Internal event data holding a file path and a Script object. Both are set by the two-argument
 * constructor, while the parameterless constructor leaves them null.
 */
using VALVINOR.Logic;

namespace VALVINOR.Engine;

internal class RuntimerScriptEvenArgs : EventArgs
{
    internal string FilePath
    {
        get; private set;
    }

    internal Script Script
    {
        get; private set;
    }

    internal RuntimerScriptEvenArgs()
    {
        
    }

    internal RuntimerScriptEvenArgs(string filePath, Script script)
    {
        FilePath = filePath;
        Script = script;
    }
}
