namespace VALVINOR.Core;

/// <summary>
/// An activity with state across passes (a loop), reset when its block is left early.
/// </summary>
public interface IResettableActivity
{
    void Reset();
}
