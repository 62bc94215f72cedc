using System.Collections.ObjectModel;
using VALVINOR.Engine;

namespace VALVINOR.Collections;

/// <summary>
/// The contexts the branches of a parallel run ended with, one per branch.
/// </summary>
public class ContextSnapshotCollection : ReadOnlyCollection<Context>
{
    public ContextSnapshotCollection(IEnumerable<Context> snapshots)
        : base(snapshots.ToList())
    {
    }
}
