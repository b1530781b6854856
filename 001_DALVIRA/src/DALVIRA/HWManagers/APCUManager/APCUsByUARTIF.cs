/*
 * Exposes the IF unit on its serial port as the artifact apcu/apcus_by_uart_if. One marked method
 * sends the IF settings, two read temperatures and power through the UART routines, and CUATData
 * returns the values those reads store.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using System;
using System.Globalization;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// The IF unit over the serial link: "setif" sends the IF settings of the sweep parameters as
    /// lowercase words, then the Att3 and digital attenuator values.
    /// </summary>
    public class APCUsByUARTIF : APCUsByUART, IArtifact
    {
        public String Type => "apcu";
        public String ID => "apcus_by_uart_if";
        public String Parameter => "";
        public event EventHandler OnArtifactEvent;

        [MethodMark]
        public bool NGIFSet(ref sSweepParameters pSweepParameters)
        {
            // The whole command is lowercased, so every joined value goes out as lowercase text;
            // both numbers use the invariant culture, with a dot as decimal separator.
            String vCmd = "setif " + String.Join(" ", pSweepParameters.CISPR, pSweepParameters.Filter10_12MHz, pSweepParameters.LogAmp,
                pSweepParameters.LogAmpEnv, pSweepParameters.IF3Plug, pSweepParameters.Mixer, pSweepParameters.TractAmp,
                pSweepParameters.InpMix, pSweepParameters.BPFFilter, pSweepParameters.IF_MDC10Amp)
                + " " + pSweepParameters.IF_Att3.ToString(CultureInfo.InvariantCulture)
                + " " + pSweepParameters.IF_DigAtt.ToString(CultureInfo.InvariantCulture) + "\r";
            // The reply lines are dropped; the result is only whether the query succeeded.
            return mUARTsCommonRoutines.CUAT_queryData(vCmd.ToLower(), out String[] vStr);
        }

        [MethodMark]
        public bool NGGETT()
        {
            return CUAT_gett();
        }

        [MethodMark]
        public bool NGGETPMON()
        {
            return CUAT_get_pmon();
        }

        public cCUATData CUATData
        {
            [MethodMark]
            get { return mCUATData; }
            [MethodMark]
            private set { mCUATData = value; }
        }
    }
}
