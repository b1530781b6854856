using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates that a type is unmanaged.</summary>
    [AttributeUsage(AttributeTargets.GenericParameter | AttributeTargets.Struct, AllowMultiple = false,
        Inherited = false)]
#if CODE_ANALYSIS_BUILD
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1018:AttributeUsageAttributesShouldHaveValidFlags")]
    public
#else
    internal
#endif
        sealed class IsUnmanagedAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="IsUnmanagedAttribute" /> class.</summary>
        public IsUnmanagedAttribute()
        {
        }
    }
}
