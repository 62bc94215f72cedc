/*
 * Event data with an IsHandled flag fixed at construction, false unless passed in.
 */
namespace VALVINOR.Engine;

internal class RuntimerScriptExceptionEvenArgs : EventArgs
{
    public bool IsHandled { get; private set; }

    public RuntimerScriptExceptionEvenArgs(bool isHandled = false)
    {
        IsHandled = isHandled;
    }
}
