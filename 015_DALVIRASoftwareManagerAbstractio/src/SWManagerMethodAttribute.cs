/*
 * A method-only marker derived from ArcMethodAttribute; one per method, and overriding methods
 * inherit it.
 */
using DALVIRA.Abstraction;
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class SWManagerMethodAttribute : ArcMethodAttribute
    {
        public SWManagerMethodAttribute() : base()
        {
        }
    }
}
