/*
 * Marker attribute for methods, allowed once per method and inherited by overrides.
 */
using System;

namespace DALVIRA.Abstraction
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple =false, Inherited = true)]
    public class ArcMethodAttribute: Attribute
    {
    }
}
