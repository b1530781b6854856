/*
 * Event arguments describing a requested hardware property: its identifiers, value type, initial
 * value as string, boolean or enum, an optional string list, and flags for its kind.
 * HardwarePropertyRequestEvent receives them.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public class HWPropArgs : EventArgs
    {
        public string ID { get; set; }
        public Type GenericType { get; set; }
        public string ValueID { get; set; }
        public string InitalString { get; set; }
        public bool IsPhysical { get; set; }
        public bool IsNeutralizable { get; set; }
        public bool IsCustom { get; set; }
        public bool IsEnum { get; set; }
        public bool IsEvent { get; set; }
        public bool IsList { get; set; }
        public bool IsFiltrable { get; set; }
        public string[] StringList { get; set; }
        public bool InitalBoolean { get; set; }
        public Enum InitalEnum { get; set; }
    }
}
