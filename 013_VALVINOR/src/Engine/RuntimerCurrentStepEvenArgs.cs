/*
 * An event argument type with no data beyond the base EventArgs.
 */
namespace VALVINOR.Engine;

internal class RuntimerCurrentStepEvenArgs : EventArgs
{
    public RuntimerCurrentStepEvenArgs()
    {

    }
}
