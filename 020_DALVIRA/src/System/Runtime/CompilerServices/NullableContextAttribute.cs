using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates the language's default nullability context.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
#if CODE_ANALYSIS_BUILD
    public
#else
    internal
#endif
        sealed class NullableContextAttribute : Attribute
    {
        /// <summary>The default nullability flag.</summary>
        public readonly byte Flag;

        /// <summary>Initializes a new instance of the <see cref="NullableContextAttribute"/> class.</summary>
        /// <param name="c">The flag to represent the language default nullablity.</param>
        public NullableContextAttribute(byte c)
        {
            Flag = c;
        }
    }
}
