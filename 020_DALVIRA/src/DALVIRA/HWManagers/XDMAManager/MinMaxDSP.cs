using System;
using System.Numerics;

namespace DALVIRA.HWManagers.XDMAManager
{
	/// <summary>
	/// Holds per-channel I/Q extremes, sums and squared sums, with BigInteger keeping the squared
	/// sums from overflowing.
	/// </summary>
	public class MinMaxDSP
	{
		public Int32 IMax { get; set; }
		public Int32 QMax { get; set; }
		public Int32 IMin { get; set; }
		public Int32 QMin { get; set; }
		public UInt64 Counter { get; set; }
		public Int64 IAvg { get; set; }
		public Int64 QAvg { get; set; }
		public BigInteger ISq { get; set; }
		public BigInteger QSq { get; set; }
	}
}
