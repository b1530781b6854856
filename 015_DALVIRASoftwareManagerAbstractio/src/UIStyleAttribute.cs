/*
 * Attaches an unsigned style number to enum members, read back through GetStyle.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public class UIStyleAttribute:Attribute
    {
        public UIStyleAttribute(ushort style)
        {
            Style = style;
        }
        public ushort Style { get; set; }
        /// <summary>
        /// Reads the member named by the value; throws IndexOutOfRangeException if it lacks
        /// UIStyleAttribute.
        /// </summary>
        public static ushort GetStyle(Enum _Value)
        {
            System.Reflection.MemberInfo memInfo = _Value.GetType().GetMember(_Value.ToString())[0];
            return (memInfo.GetCustomAttributes(typeof(UIStyleAttribute), false)[0] as UIStyleAttribute).Style;
        }
    }
}
