/*
 * Holds process-wide unit objects for frequency, time, amplitude, ratio and percent, plus a
 * factory for amplitude converters; each stays null until something assigns it.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public static class GlobalUnits
    {
        [Description("frequency")]
        public static IUnit Freq_Unit;
        [Description("time")]
        public static IUnit Time_Unit;
        [Description("amplitude")]
        public static IUnit Amp_Unit;
        [Description("minamplitude")]
        public static IUnit MinAmp_Unit;
        [Description("ratio")]
        public static IUnit Ratio_Unit;
        [Description("%")]
        public static IUnit Percent_Unit;

        /// <summary>
        /// Given a string and a flag, yields a double-to-double conversion; invoking it while null
        /// throws NullReferenceException.
        /// </summary>
        public static Func<string, bool, Func<double, double>> GetAmplitudeCodec;
    }
}
