/*
 * Declares a class-only attribute, allowed once per class, holding an optional name.
 */
using System;

namespace BelnoLin.SchedulerAbstract
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BitfieldName : Attribute
    {
        public string Name { get; set; }
        /// <summary>
        /// Parameterless use leaves Name null unless set by property.
        /// </summary>
        public BitfieldName() { }
        public BitfieldName(string name)
        {
            Name = name;
        }
    }
}
