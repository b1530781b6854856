/*
 * Sends calibration-source settings to the shelf manager over the UART link of the APCUsByUART
 * base. The constructor seeds mSMParameters with defaults and builds keyword tables. Enum tables
 * are indexed by each enum's integer value, and the sensor tables by 0 and 1 for false and true.
 * NGCalibrationSourceSet looks each of the caller's settings up in those tables, joins them into
 * one calsetstate line and returns whether the query succeeded.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using VelleVo.FPGADevice.SharedModules.Hardware;
using System;

namespace DALVIRA.HWManagers.APCUManager
{
    using static APCUsCommonRoutines;

    public class APCUsByUARTShelfManager : APCUsByUART, IArtifact
    {
        private String[] mSMCommandString;
        private String[] mCalPwrSwString;
        private String[] mCalSpdt1String;
        private String[] mCalSpdt2String;
        private String mCalLedStableString;
        private String[] mCalLedString;
        private String[] mCalSNSPowerString;
        private String[] mCalSNSPrsntString;
        private String[] mCalSNSCurIntString;

        public String Type => "apcu";
        public String ID => "apcus_by_uart_sm";
        public String Parameter => "";
        public event EventHandler OnArtifactEvent;


        public APCUsByUARTShelfManager()
        {
            mSMParameters.mCalPwrSw = eCalPwrSw.PwrSwOff;
            mSMParameters.mCalSpdt1 = eCalSpdt1.Spdt1Off;
            mSMParameters.mCalSpdt2 = eCalSpdt2.Spdt2Off;
            mSMParameters.mCalLed1 = eCalLed.LedOff;
            mSMParameters.mCalLed2 = eCalLed.LedOff;
            mSMParameters.mCalLed3 = eCalLed.LedOff;
            mSMParameters.mCalLed4 = eCalLed.LedOff;
            mSMParameters.mCalLed5 = eCalLed.LedOff;
            mSMParameters.mCalSNSPower = false;
            mSMParameters.mCalSNSPrsnt = false;
            mSMParameters.mCalSNSCurInt = false;
            mSMParameters.mCalGenMPR50Level = -10;

            // Indexed by (int)eSMCommand; three slots, two filled.
            mSMCommandString = new string[3];

            mSMCommandString[(int)eSMCommand.cmdSMCalSetStateOut] = "calsetstate";
            mSMCommandString[(int)eSMCommand.cmdSMCalGetState] = "calgetstate";

            mCalPwrSwString = new string[3];
            mCalPwrSwString[(int)eCalPwrSw.PwrSwOff] = "pwrswoff";
            mCalPwrSwString[(int)eCalPwrSw.PwrSwInt] = "pwrswint";
            mCalPwrSwString[(int)eCalPwrSw.PwrSwExt] = "pwrswext";

            mCalSpdt1String = new string[2];
            mCalSpdt1String[(int)eCalSpdt1.Spdt1Off] = "spdt1off";
            mCalSpdt1String[(int)eCalSpdt1.Spdt1On] = "spdt1on";

            mCalSpdt2String = new string[2];
            mCalSpdt2String[(int)eCalSpdt2.Spdt2Off] = "spdt2off";
            mCalSpdt2String[(int)eCalSpdt2.Spdt2On] = "spdt2on";

            // Prefix of the LED block; each LED then adds one letter from mCalLedString.
            mCalLedStableString = "led";
            mCalLedString = new string[4];
            // Single upper-case letters per LED state; they reach the device upper-case because
            // this command is never lower-cased.
            mCalLedString[(int)eCalLed.LedOff] = "N";
            mCalLedString[(int)eCalLed.LedRed] = "R";
            mCalLedString[(int)eCalLed.LedGreen] = "G";
            mCalLedString[(int)eCalLed.LedYellow] = "Y";

            // Indexed by the boolean flag: 0 for false, 1 for true.
            mCalSNSPowerString = new string[2];
            mCalSNSPowerString[0] = "snsoff";
            mCalSNSPowerString[1] = "snson";

            mCalSNSPrsntString = new string[2];
            mCalSNSPrsntString[0] = "snsprsntlow";
            mCalSNSPrsntString[1] = "snsprsnthigh";

            mCalSNSCurIntString = new string[2];
            mCalSNSCurIntString[0] = "curintlow";
            mCalSNSCurIntString[1] = "curinthigh";
        }


        public cCUATData CUATData
        {
            [MethodMark]
            get { return mCUATData; }
            [MethodMark]
            private set { mCUATData = value; }
        }


        /// <summary>
        /// pSMParameters is passed by ref but only read. Only the power switch, the two SPDT
        /// states, the sensor power flag and the five LEDs are sent. The reply is discarded and the
        /// result is the query's success.
        /// </summary>
        [MethodMark]
        public bool NGCalibrationSourceSet(ref sSMParameters pSMParameters)
        {
            String[] vResponse;
            String vCmd, vLeds;

            var vSendCmd = eSMCommand.cmdSMCalSetStateOut;

            vLeds = "";
            // The LED block is "led[" plus one letter per LED in order 1 to 5, then "]". For
            // example, LED1 red, LED3 green and the rest off gives "led[RNGNN]".
            vLeds = vLeds + mCalLedStableString + "[";
            vLeds += Convert.ToString(mCalLedString[(int)pSMParameters.mCalLed1]);
            vLeds += Convert.ToString(mCalLedString[(int)pSMParameters.mCalLed2]);
            vLeds += Convert.ToString(mCalLedString[(int)pSMParameters.mCalLed3]);
            vLeds += Convert.ToString(mCalLedString[(int)pSMParameters.mCalLed4]);
            vLeds += Convert.ToString(mCalLedString[(int)pSMParameters.mCalLed5]);
            vLeds += "]";

            // Order: command, power switch, spdt1, spdt2, sensor power, LED block. With the
            // constructor defaults the line is "calsetstate pwrswoff spdt1off spdt2off snsoff
            // led[NNNNN]\r".
            vCmd = mSMCommandString[(int)vSendCmd] + " " +
                                Convert.ToString(mCalPwrSwString[(int)pSMParameters.mCalPwrSw])
                                + " "
                                + Convert.ToString(mCalSpdt1String[(int)pSMParameters.mCalSpdt1])
                                + " "
                                + Convert.ToString(mCalSpdt2String[(int)pSMParameters.mCalSpdt2])
                                + " "
                                + Convert.ToString(mCalSNSPowerString[pSMParameters.mCalSNSPower ? 1 : 0]) +
                                    " "
                                + vLeds + "\r";

            return mUARTsCommonRoutines.CUAT_queryData(vCmd, out vResponse);
        }
    }
}
