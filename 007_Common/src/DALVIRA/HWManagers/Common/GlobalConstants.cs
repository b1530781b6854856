/*
 * Defines an empty marker attribute for methods and groups string constants that name artifact
 * kinds inside a nested class.
 */
namespace DALVIRA.HWManagers.Common
{   
    using System;

    public class MethodMarkAttribute : Attribute
    {
        public MethodMarkAttribute()
        { }
    }

    public static class GlobalConstants
    {
        public class ArtifactType
        {
            public const string IP_CORES = "ipcores";
            public const string CUS = "cus";
            public const string DEFAULT_HW = "default_hw";
        }
    }
}
