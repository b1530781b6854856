using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates the nullability of reference types.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
#if CODE_ANALYSIS_BUILD
    public
#else
    internal
#endif
        sealed class NullableAttribute : Attribute
    {
        /// <summary>Flags describing the nullability of the type.</summary>
        public readonly byte[] NullableFlags;

        /// <summary>Initializes a new instance of the <see cref="NullableAttribute"/> class.</summary>
        /// <param name="c">The flag.</param>
        public NullableAttribute(byte c)
        {
            NullableFlags = new byte[] { c };
        }

        /// <summary>Initializes a new instance of the <see cref="NullableAttribute"/> class.</summary>
        /// <param name="c">The flag to represent the type.</param>
        public NullableAttribute(byte[] c)
        {
            NullableFlags = c;
        }
    }
}
