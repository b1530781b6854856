using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate |
        AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Module | AttributeTargets.Struct,
        AllowMultiple = false)]
#if CODE_ANALYSIS_BUILD
    public
#else
    internal
#endif
        sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
