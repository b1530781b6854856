/*
 * Attributes that tag register-struct fields with device offsets; DspCoreGeneric reflects on them
 * to size writes and find the control register.
 */
using System;

namespace DALVIRA.HWManagers.XDMAManager
{
	public class DspNodeAttribute:Attribute { }
	public class DspRegisterAttribute: Attribute
	{
		public UInt64 Offset { get; set; }
	}
	public class DspArrayAttribute: DspRegisterAttribute
	{
		public Int32 Size { get; set; }
	}
	public class DspControlAttribute:DspRegisterAttribute
	{
		public UInt32 StatusMask { get; set; }
		public UInt32 WriteCmd { get; set; }
	}
}
