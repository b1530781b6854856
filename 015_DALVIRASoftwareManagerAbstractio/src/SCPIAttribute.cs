/*
 * Marks code elements with SCPI long and short names, an access mode and flags. Several may be
 * applied to one element, and members of derived types do not inherit them.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public class ScpiAttribute : System.Attribute
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public enum ScpiAttributeMode
        {
            Read, Write, ReadWrite,
            /// <summary>
            /// QRY_ONLY is an alias of Read, so both names compare equal.
            /// </summary>
            QRY_ONLY = Read
        }
        public ScpiAttributeMode Mode { get; set; }
        public bool IsDefaultCommand { get; set; }
        public bool IsOverlapped { get; set; }

        /// <summary>
        /// A default, not overlapped command, as the other common commands are declared.
        /// </summary>
        public ScpiAttribute(string longName, string shortName, ScpiAttributeMode mode) : this(longName, shortName, mode, true, false) { }

        /// <summary>
        /// Full form, letting a caller mark a command as not default or as overlapped.
        /// </summary>
        public ScpiAttribute(string longName, string shortName, ScpiAttributeMode mode, bool isDefaultCommand, bool isOverlapped)
        {
            LongName = longName;
            ShortName = shortName;
            Mode = mode;
            IsDefaultCommand = isDefaultCommand;
            IsOverlapped = isOverlapped;
        }
    }
}
