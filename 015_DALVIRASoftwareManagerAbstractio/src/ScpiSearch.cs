/*
 * A marker attribute with no data, usable on any target, repeatable and inherited.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ScpiSearch : System.Attribute
    {
        public ScpiSearch() : base() { }
    }
}
