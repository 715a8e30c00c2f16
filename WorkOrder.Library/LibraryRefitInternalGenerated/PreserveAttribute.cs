/*
 * Declares an internal sealed attribute with no behavior of its own; only its presence and its two
 * public flags carry meaning to whatever inspects it. It can be applied once per target to types
 * and most member kinds, and it is hidden from editor completion and code coverage.
 */
#pragma warning disable
namespace WorkOrder.LibraryRefitInternalGenerated
{
    using global::System;
    using global::System.Net.Http;
    using global::System.Collections.Generic;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore
