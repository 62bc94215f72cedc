using System;
using System.ComponentModel;

namespace ObsaNex.MasterConnectionRefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Enum
        | AttributeTargets.Constructor
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Interface
        | AttributeTargets.Delegate
    )]
    internal sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// If true, the marked type, or all inheriting types, all instantiated generics over it or its subtypes,
        /// and their respective constructors, are preserved.
        /// </summary>
        public bool AllMembers;

        /// <summary>
        /// If true, the constructors of the marked type (even if implicit) are preserved.
        /// </summary>
        public bool Conditional;
    }
}
