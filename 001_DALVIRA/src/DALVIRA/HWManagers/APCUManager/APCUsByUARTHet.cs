/*
 * Drives the Het unit over the UART link of the APCUsByUART base. It turns enum-valued settings
 * into lower-case text commands and parses text replies back into enums. The constructor fills
 * mHetParameters with defaults and builds string tables whose index is each enum's integer value.
 * NGHetSend uses those same tables both to format commands and to match reply tokens. Every
 * command ends with a carriage return and goes through mUARTsCommonRoutines.CUAT_queryData, and
 * NGHetSend returns the combined success of those queries. NGGETT, NGGETPMON and CUATData pass
 * straight through to base-class members.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using System;
using System.Globalization;

namespace DALVIRA.HWManagers.APCUManager
{
    using static APCUsCommonRoutines;

    public class APCUsByUARTHet : APCUsByUART, IArtifact
    {
        /// <summary>
        /// Keywords indexed by (int)eHetCommand; the array has 9 slots and the constructor fills
        /// seven of them.
        /// </summary>
        private String[] mHetCommandString;
        private String[] mHetEXTRefInString;
        private String[] mHetRefOutString;
        private String[] mHetRefOutFreq100String;
        private String[] mHetThirdString;
        private String[] mHetMixString;
        private String[] mHetRefIn2String;
        private String[] mHetRefOut1String;
        private String[] mHetLocker1String;
        private String[] mHetLocker2String;
        /// <summary>
        /// Three slots with two filled; String.Compare never reports a null slot equal to a reply
        /// token, so the empty slot can never match.
        /// </summary>
        private String[] mHetStatExtRefInString;
        /// <summary>
        /// setoscdp always uses the rdac entry and getoscdp always uses the eemem entry.
        /// </summary>
        private String[] mHetOscDPTargetString;


        public String Type => "apcu";
        public String ID => "apcus_by_uart_het";
        public String Parameter => "";
        public event EventHandler OnArtifactEvent;


        /// <summary>
        /// Each table below is indexed by its enum's integer value. Formatting (enum to token) and
        /// parsing (token to enum) both rely on the enum values matching these indexes.
        /// </summary>
        public APCUsByUARTHet()
        {
            mHetParameters.mHetThird = eHetThird.thirdOff;
            mHetParameters.mHetMix = eHetMix.mixInt;
            mHetParameters.mHetRefOut = eHetRefOut.refoutoff;
            mHetParameters.mHetRefOutFreq100 = eHetRefOutFreq100.refoutfreq10;
            mHetParameters.mHetEXTRefIn = eHetEXTRefIn.extrefinoff;
            mHetParameters.mHetEXTRefInFreq = 10;
            mHetParameters.mHetLockTime = 1000;
            mHetParameters.mHetPauseTime = 1;

            mHetCommandString = new string[9];

            mHetCommandString[(int)eHetCommand.hetCmdSetRearIO] = "setreario";
            mHetCommandString[(int)eHetCommand.hetCmdGetRearIO] = "getreario";
            mHetCommandString[(int)eHetCommand.hetCmdGetHet] = "gethet";
            mHetCommandString[(int)eHetCommand.hetCmdSetHetOut] = "sethet";
            mHetCommandString[(int)eHetCommand.hetCmdSetOscDP] = "setoscdp";
            mHetCommandString[(int)eHetCommand.hetCmdGetOscDP] = "getoscdp";
            mHetCommandString[(int)eHetCommand.hetCmdStoreValueOscDP] = "storevalueoscdp";

            mHetThirdString = new string[2];
            mHetThirdString[(int)eHetThird.thirdOff] = "thirdoff";
            mHetThirdString[(int)eHetThird.thirdOn] = "thirdon";

            mHetMixString = new string[2];
            mHetMixString[(int)eHetMix.mixInt] = "intmix";
            mHetMixString[(int)eHetMix.mixExt] = "extmix";

            mHetRefOutString = new string[2];
            mHetRefOutString[(int)eHetRefOut.refoutoff] = "refoutoff";
            mHetRefOutString[(int)eHetRefOut.refouton] = "refouton";

            mHetRefOutFreq100String = new string[2];
            // Reference-out frequencies are sent and parsed as these literal tokens, not as
            // numbers.
            mHetRefOutFreq100String[(int)eHetRefOutFreq100.refoutfreq10] = "10mhz";
            mHetRefOutFreq100String[(int)eHetRefOutFreq100.refoutfreq100] = "100mhz";

            mHetRefOut1String = new string[2];
            mHetRefOut1String[(int)eHetRefOut1.refOut1Off] = "refout1off";
            mHetRefOut1String[(int)eHetRefOut1.refOut1On] = "refout1on";

            mHetEXTRefInString = new string[3];
            mHetEXTRefInString[(int)eHetEXTRefIn.extrefinoff] = "extrefinoff";
            mHetEXTRefInString[(int)eHetEXTRefIn.extrefinon] = "extrefinon";
            mHetEXTRefInString[(int)eHetEXTRefIn.extrefinauto] = "extrefinauto";

            mHetRefIn2String = new string[2];
            mHetRefIn2String[(int)eHetRefIn2.refIn2Off] = "refin2off";
            mHetRefIn2String[(int)eHetRefIn2.refIn2On] = "refin2on";

            mHetLocker1String = new string[2];
            mHetLocker1String[(int)eHetLocker1.lockerNotLock1] = "notlock1";
            mHetLocker1String[(int)eHetLocker1.lockerLocked1] = "locked1";

            mHetLocker2String = new string[2];
            mHetLocker2String[(int)eHetLocker2.lockerNotLock2] = "notlock2";
            mHetLocker2String[(int)eHetLocker2.lockerLocked2] = "locked2";

            mHetStatExtRefInString = new string[3];
            mHetStatExtRefInString[(int)eHetStatExtRefIn.statExtRefInOff] = "stat_extrefinoff";
            mHetStatExtRefInString[(int)eHetStatExtRefIn.statExtRefInOn] = "stat_extrefinon";

            mHetOscDPTargetString = new string[2];
            mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetEEMEM] = "eemem";
            mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetRDAC] = "rdac";
        }


        /// <summary>
        /// Returns the inherited CUAT_gett result unchanged.
        /// </summary>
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
        /// Read-only from outside; the setter is private and writes the inherited mCUATData.
        /// </summary>
        public cCUATData CUATData
        {
            [MethodMark]
            get { return mCUATData; }
            [MethodMark]
            private set { mCUATData = value; }
        }


        /// <summary>
        /// Sends one Het command built from pHetParameters; the get commands write parsed reply
        /// values back into it. vSWOp starts true and is ANDed with each query result, so two-query
        /// commands return false if either query fails. A command with no case here, such as
        /// setreario or getreario, sends nothing and returns true.
        /// </summary>
        [MethodMark]
        public bool NGHetSend(eHetCommand pHetCommand, ref sHetParameters pHetParameters)
        {
            bool vSWOp = true;
            String[] vStr;
            String vCmd;
            String[] vCmps;

            switch (pHetCommand)
            {
            case eHetCommand.hetCmdGetHet:



                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd += "\r";
                vCmd = vCmd.ToLower();

                // vSWTmp keeps this query's own result so the reply is parsed only when that query
                // succeeded.
                bool vSWTmp = mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                vSWOp &= vSWTmp;

                if (vSWTmp)
                {
                    // Il risultato è una stringa con i dati di risposta dello strumento
                    // separati da spazi quindi devo convertirli da stringhe in variabili
                    // di tipo specifico e corretto per i successivi utilizzi

                    vCmps = vStr[0].ToLower().Split(" ");

                    // Only a reply with exactly 13 tokens is parsed. Splitting on a single space
                    // turns doubled spaces into empty tokens and changes the count. Any other
                    // count leaves pHetParameters untouched while the method still returns the
                    // query's success. Positions are: 0 third, 1 mix, 2 refout, 3 refout
                    // frequency, 4 refout1, 5 extrefin, 6 extrefin frequency, 7 extrefin status, 8
                    // refin2, 9 locker1, 10 locker2, 11 lock time, 12 pause time. A token that
                    // matches no table entry leaves that field at its previous value. The numeric
                    // tokens go through Convert, which throws FormatException on non-numeric text.
                    if (vCmps.Length == 13)
                    {
                        // mHetThird:
                        for (int i = 0; i < mHetThirdString.Length; i++)
                            if (String.Compare(vCmps[0], mHetThirdString[i]) == 0)
                                pHetParameters.mHetThird = (eHetThird)i;

                        // mHetMix:
                        for (int i = 0; i < mHetMixString.Length; i++)
                            if (String.Compare(vCmps[1], mHetMixString[i]) == 0)
                                pHetParameters.mHetMix = (eHetMix)i;

                        // mHetRefOut:
                        for (int i = 0; i < mHetRefOutString.Length; i++)
                            if (String.Compare(vCmps[2], mHetRefOutString[i]) == 0)
                                pHetParameters.mHetRefOut = (eHetRefOut)i;

                        // mHetRefOutFreq100:
                        for (int i = 0; i < mHetRefOutFreq100String.Length; i++)
                            if (String.Compare(vCmps[3], mHetRefOutFreq100String[i]) == 0)
                                pHetParameters.mHetRefOutFreq100 = (eHetRefOutFreq100)i;

                        // mHetRefOut1:
                        for (int i = 0; i < mHetRefOut1String.Length; i++)
                            if (String.Compare(vCmps[4], mHetRefOut1String[i]) == 0)
                                pHetParameters.mHetRefOut1 = (eHetRefOut1)i;

                        // mHetEXTRefIn:
                        for (int i = 0; i < mHetEXTRefInString.Length; i++)
                            if (String.Compare(vCmps[5], mHetEXTRefInString[i]) == 0)
                                pHetParameters.mHetEXTRefIn = (eHetEXTRefIn)i;

                        // mHetEXTRefInFreq:
                        pHetParameters.mHetEXTRefInFreq = Convert.ToInt32(vCmps[6]);

                        // mHetStatExtRefIn:
                        for (int i = 0; i < mHetStatExtRefInString.Length; i++)
                            if (String.Compare(vCmps[7], mHetStatExtRefInString[i]) == 0)
                                pHetParameters.mHetStatExtRefIn = (eHetStatExtRefIn)i;

                        // mHetRefIn2:
                        for (int i = 0; i < mHetRefIn2String.Length; i++)
                            if (String.Compare(vCmps[8], mHetRefIn2String[i]) == 0)
                                pHetParameters.mHetRefIn2 = (eHetRefIn2)i;

                        // mHetLocker1:
                        for (int i = 0; i < mHetLocker1String.Length; i++)
                            if (String.Compare(vCmps[9], mHetLocker1String[i]) == 0)
                                pHetParameters.mHetLocker1 = (eHetLocker1)i;

                        // mHetLocker2:
                        for (int i = 0; i < mHetLocker2String.Length; i++)
                            if (String.Compare(vCmps[10], mHetLocker2String[i]) == 0)
                                pHetParameters.mHetLocker2 = (eHetLocker2)i;

                        //mHetLockTime
                        pHetParameters.mHetLockTime = Convert.ToUInt32(vCmps[11]);

                        //mHetPauseTime
                        pHetParameters.mHetPauseTime = Convert.ToUInt32(vCmps[12]);
                    }
                }
                break;

            case eHetCommand.hetCmdSetHetOut:

                // sethet carries eight values in fixed order: third, mix, refout, refout
                // frequency, extrefin, extrefin frequency, lock time, pause time. refout1, refin2
                // and the locker and status fields are read by gethet but never sent. With the
                // constructor defaults the line is "sethet thirdoff intmix refoutoff 10mhz
                // extrefinoff 10 1000 1\r". An enum value outside its table throws
                // IndexOutOfRangeException.
                vCmd = mHetCommandString[(int)pHetCommand];
                // mHetThird:
                vCmd = vCmd + " " + Convert.ToString(mHetThirdString[(int)pHetParameters.mHetThird]);

                // mHetMix:
                vCmd = vCmd + " " + Convert.ToString(mHetMixString[(int)pHetParameters.mHetMix]);

                // mHetRefOut:
                vCmd = vCmd + " " + Convert.ToString(mHetRefOutString[(int)pHetParameters.mHetRefOut]);

                // mHetRefOutFreq100:
                vCmd = vCmd + " " + Convert.ToString(mHetRefOutFreq100String[(int)pHetParameters.mHetRefOutFreq100]);

                // mHetExtRefIn:
                vCmd = vCmd + " " + Convert.ToString(mHetEXTRefInString[(int)pHetParameters.mHetEXTRefIn]);

                // reffreqHz:
                vCmd = vCmd + " " + Convert.ToString(pHetParameters.mHetEXTRefInFreq);

                // mHetLockTime
                vCmd = vCmd + " " + Convert.ToString(pHetParameters.mHetLockTime);

                // mHetPauseTime
                vCmd = vCmd + " " + Convert.ToString(pHetParameters.mHetPauseTime);

                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();

                // The reply is discarded; only the query's success counts.
                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);
                break;

            case eHetCommand.hetCmdSetOscDP:
                // Two commands are sent, for index 1 and then index 2, each aimed at the rdac
                // target with a fixed 0 argument and the value in hex.
                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(1);
                vCmd = vCmd + " " + Convert.ToString(mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetRDAC]);
                vCmd = vCmd + " " + Convert.ToString(0);
                // ToString("X") gives upper-case hex that the ToLower below lowers: mHetOscDP1 =
                // 200 gives "C8", sent as "setoscdp 1 rdac 0 c8\r".
                vCmd = vCmd + " " + pHetParameters.mHetOscDP1.ToString("X");
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();
                // The second command is sent even if this one failed; both results end up ANDed
                // into vSWOp.
                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(2);
                vCmd = vCmd + " " + Convert.ToString(mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetRDAC]);
                vCmd = vCmd + " " + Convert.ToString(0);
                vCmd = vCmd + " " + pHetParameters.mHetOscDP2.ToString("X");
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();
                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                break;

            case eHetCommand.hetCmdGetOscDP:
                // Reads each value from the eemem target, whereas setoscdp writes to rdac.
                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(1);
                vCmd = vCmd + " " + Convert.ToString(mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetEEMEM]);
                vCmd = vCmd + " " + Convert.ToString(0);
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();
                
                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                // A failed query or an empty reply returns false before the first reply line is read.
                if (!vSWOp || vStr == null || vStr.Length == 0)
                    return false;

                // Only the first space-separated token of the first reply line is used, read as
                // hex: a reply starting "c8" sets mHetOscDP1 to 200.
                var vIndexes = vStr[0].ToLower().Split(' ');

                pHetParameters.mHetOscDP1 = uint.Parse(vIndexes[0], NumberStyles.HexNumber);

                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(2);
                vCmd = vCmd + " " + Convert.ToString(mHetOscDPTargetString[(int)eHetOscDPTarget.oscDPTargetEEMEM]);
                vCmd = vCmd + " " + Convert.ToString(0);
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();

                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                // Returning here leaves mHetOscDP1 already updated from the first reply while
                // mHetOscDP2 keeps its old value.
                if (!vSWOp || vStr == null || vStr.Length == 0)
                    return false;

                vIndexes = vStr[0].ToLower().Split(' ');

                pHetParameters.mHetOscDP2 = uint.Parse(vIndexes[0], NumberStyles.HexNumber);

                break;


                case eHetCommand.hetCmdStoreValueOscDP:
                // storevalueoscdp is sent for index 1 and then index 2 with no other argument.
                // Replies are ignored, and the second command goes out even if the first failed.
                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(1);
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();

                

                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);

                vCmd = mHetCommandString[(int)pHetCommand];
                vCmd = vCmd + " " + Convert.ToString(2);
                vCmd = vCmd + "\r";
                vCmd = vCmd.ToLower();

                
                vSWOp &= mUARTsCommonRoutines.CUAT_queryData(vCmd, out vStr);


                break;

            }

            return vSWOp;
        }

    }
}
