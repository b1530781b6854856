/*
 * Exposes the preselector unit on its serial port as the artifact apcu/apcus_by_uart_pres, with
 * marked methods that read temperatures and power and a property that returns the data they fill.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using System;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// The preselector unit over the serial link: temperatures, power monitor and its data.
    /// </summary>
    public class APCUsByUARTPres : APCUsByUART, IArtifact
    {
        public String Type => "apcu";
        public String ID => "apcus_by_uart_pres";
        public String Parameter => "";
        public event EventHandler OnArtifactEvent;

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

        /// <summary>
        /// Returns the data object that NGGETT and NGGETPMON fill.
        /// </summary>
        public cCUATData CUATData
        {
            [MethodMark]
            get { return mCUATData; }
            [MethodMark]
            private set { mCUATData = value; }
        }
    }
}
