using System;
using System.Globalization;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Base of the units driven over a serial port: each unit has its own port, named by its
    /// entry in the device parameters (sCUData.CUATUARTObject.connectionPort).
    /// </summary>
    public abstract class APCUsByUART : APCUsCommonRoutines
    {
        protected UARTsCommonRoutines mUARTsCommonRoutines = new UARTsCommonRoutines();

        public string PortName
        {
            get { return mUARTsCommonRoutines.CUATSerialPort.PortName; }
            set { mUARTsCommonRoutines.CUATSerialPort.PortName = value; }
        }

        /// <summary>
        /// "gett" answers one line of the seven temperatures t1 t2 t3 t4 tuno1 tuno2 tcpu.
        /// </summary>
        public bool CUAT_gett()
        {
            if (!mUARTsCommonRoutines.CUAT_queryData("gett\r", out string[] vStr) || vStr.Length == 0)
                return false;
            string[] vT = vStr[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            cCUATTemperatureStruct[] vTo = { mCUATData.CUATTemperatures.T1, mCUATData.CUATTemperatures.T2, mCUATData.CUATTemperatures.T3, mCUATData.CUATTemperatures.T4,
                mCUATData.CUATTemperatures.TUNO1, mCUATData.CUATTemperatures.TUNO2, mCUATData.CUATTemperatures.TCPU };
            for (int i = 0; i < Math.Min(vT.Length, vTo.Length); i++)
                vTo[i].Temperature = double.Parse(vT[i], CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// "getpmon" answers one line with the voltage of each power channel.
        /// </summary>
        public bool CUAT_get_pmon()
        {
            if (!mUARTsCommonRoutines.CUAT_queryData("getpmon\r", out string[] vStr) || vStr.Length == 0)
                return false;
            string[] vV = vStr[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Math.Min(vV.Length, mCUATData.CUATPowers.PowersArrayLength); i++)
            {
                mCUATData.CUATPowers.PowersArray[i].Voltage = double.Parse(vV[i], CultureInfo.InvariantCulture);
                mCUATData.CUATPowers.PowersArray[i].Valid = true;
            }
            return true;
        }
    }
}
