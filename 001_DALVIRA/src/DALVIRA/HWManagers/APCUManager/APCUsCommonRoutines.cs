/*
 * Holds shared state and data types for the device-control managers: static preselector and IF
 * tables, static sweep parameter records, and a per-instance device record (cCUATData). Every
 * instance built resets the static sweep records and the two init flags through the constructor,
 * so all instances see, and reset, the same sweep state. setPresTable and setIFTable install the
 * lookup tables, decoding band and filter from each IDP or sorting by frequency.
 * GetIDPByIntegerFreq then maps a frequency through a sweep's band table into m_PresFilters, so
 * setPresTable has to run before any lookup. The nested types add version records with ordering
 * operators, byte-packed SPI status layouts, mode enums and the command-code list.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Net.NetworkInformation;


namespace DALVIRA.HWManagers.APCUManager
{
    public abstract class APCUsCommonRoutines
    {
        /// <summary>
        /// Get-only, so it can be assigned only in the constructor; each instance holds its own
        /// logger reference.
        /// </summary>
        protected NLog.Logger Log { get; }

        #region CommProps

        /// <summary>
        /// Per-instance record, unlike the static tables and sweep records below, which all
        /// instances share. The constructor fills its nested objects, so code reading CUATVersion,
        /// CUATTemperatures or CUATPowers finds them non-null unless they are replaced later.
        /// </summary>
        public cCUATData mCUATData;

        public const byte mAtt2Shift0 = 127;

        public const double mAtt2ShiftStep = 0.25;

        public const double mDigAttShiftStep = 0.5;

        #region Command and datalist properties

        /// <summary>
        /// Static, so it is shared by every instance; in this class it is only ever set to false,
        /// and each new instance clears it again.
        /// </summary>
        public static bool isInitedSPI = false;

        /// <summary>
        /// Shared by all instances like isInitedSPI; creating any instance resets it to false.
        /// </summary>
        public static bool isInitedTables = false;

        #endregion Command and datalist properties
        #endregion CommProps

        #region Sweep Support Structures

        /// <summary>
        /// A static struct field: writing through mSweepSupportParameters.Field changes the stored
        /// value in place, whereas copying it into a local and editing the copy leaves the static
        /// untouched.
        /// </summary>
        public static APCUsCommonRoutines.sSweepSupportParameters mSweepSupportParameters;
        #endregion Sweep Support Structures

        #region static Related tables

        //Таблица ПЧ
        public static sIFItemDataWP1[] m_IF2TableWP1;

        //Таблица пресселектора
        public static sPresItemData[] m_PresFilters;

        public const int m_PresFilters_BandsFiltersFirstIndex = 2;

        public const int m_PresFilters_BandsFiltersYIG30FirstIndex = 265, //последний номер идп потоков с фильтром 1018
                         m_PresFilters_BandsFiltersYIG500FirstIndex = 1932; //последний номер идп потоков с эллиптическими фильтрами;

        /// <summary>
        /// These three constants split an IDP in setPresTable: the low 11 bits (BandMask, 0x7FF)
        /// give the band number and the next 5 bits (shift 11, mask 0x1F) give the filter code.
        /// </summary>
        public const int FilterMask = 0x1F;

        public const int BandMask = 0x7FF;

        public const int IDPBitShift = 11;

        //Интерфейсный блок - гетеродин 

        public static sPresParameters mPresParameters = new sPresParameters();

        //Управление гетеродином
        public static sHetParameters mHetParameters = new sHetParameters();

        //Состояние СМ
        public static sSMParameters mSMParameters = new sSMParameters();
        #endregion

        #region GUI Common Structs
        //Структура шагов развертки:
        public static APCUsCommonRoutines.sSweepParameters mSweepParameters = new APCUsCommonRoutines.sSweepParameters();

        #endregion GUI Common Structs

        /// <summary>
        /// Builds the instance's own device record and then resets state shared by every instance,
        /// so creating a second instance wipes sweep settings the first one made.
        /// </summary>
        public APCUsCommonRoutines()
        {
            mCUATData = new cCUATData();
            // Both flags are static, so this clears them for all instances, not just this one.
            isInitedSPI = false;
            isInitedTables = false;
            Log = NLog.LogManager.GetCurrentClassLogger();

            mCUATData.CUATHASH = "00000000000000000000000000000000";
            mCUATData.CUATVersion = new cCUATVersion();
            mCUATData.CUATTemperatures = new cCUATTemperatures();
            mCUATData.CUATAssignedOuterSerialNumber = "0123456789";
            mCUATData.CUATPowers = new cCUATPowers();

            // The UFP64 frequency fields are given objects here, before
            // APCUCommonRoutinesResetStructs writes their intValue at the end of the constructor.
            mSweepParameters.NGSubspanStartFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepParameters.NGSubspanFreqStep = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepParameters.NGSubspanStopFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepParameters.NGSubspanCurrentNextFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            // mSweepSupportParameters is a static struct, so these assignments replace the UFP64
            // fields of the shared static value directly.
            mSweepSupportParameters.NGMachineStartFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepSupportParameters.NGMachineStopFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepSupportParameters.NGNextStartFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);
            mSweepSupportParameters.NGNextStopFreq = new Gamma.KernelHelpers.UFP64(24u, 0L);

            // Runs last, once every UFP64 field it touches has been assigned above.
            APCUCommonRoutinesResetStructs();
        }

        #region GetSweepIDPIndex

        /// <summary>
        /// Maps a frequency to a preselector IDP in two stages: it scans the sweep's SweepIDPsTable
        /// for the first band whose rounded FreqStop is not below the frequency, then uses that
        /// band's IDPIndex as an index into m_PresFilters and returns the IDP stored there. The
        /// scan stops at the first match, so bands must be in ascending FreqStop order for the
        /// result to be the band that contains the frequency. m_PresFilters must already be set by
        /// setPresTable.
        /// </summary>
        public static uint GetIDPByIntegerFreq(ref APCUsCommonRoutines.sSweepParameters pSweepParameters, UInt64 pIntegerFreq)
        {
            // Integer division rounds down to a multiple of 10,000,000: 123,456,789 becomes
            // 120,000,000. pIntegerFreq is passed by value, so the caller's variable keeps its
            // original value.
            pIntegerFreq = (pIntegerFreq / 10000000) * 10000000; //Ишем границу для округлённой к 10МГц частоты
            uint l_IdpIndx = 0;
            try
            {
                // Each FreqStop is rounded to the nearest whole number before the compare.
                // Example: with stops 99,999,999.6 and 250,000,000 and an input of 120,000,000,
                // entry 0 rounds to 100,000,000, which is below the input, so the scan moves on to
                // index 1 and stops there. A negative FreqStop makes Convert.ToUInt64 throw
                // OverflowException, which this catch does not handle.
                while (Convert.ToUInt64(Math.Round(pSweepParameters.SweepIDPsTable[l_IdpIndx].FreqStop)) < pIntegerFreq)
                {
                    l_IdpIndx++;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Reached when every band's stop is below the frequency, or when the table is
                // empty: the scan then reads past the end of the array. The
                // IndexOutOfRangeException is turned into a general Exception.
                throw new Exception("Неправильный выбор значения из массива m_PresFilters");
            }

            // The returned IDP comes from m_PresFilters, not from the band entry itself, so an
            // IDPIndex beyond m_PresFilters throws IndexOutOfRangeException here.
            if (l_IdpIndx >= pSweepParameters.SweepIDPsTable.Length)
                throw new Exception("Неправильный выбор значения из массива m_PresFilters");
            else
                return m_PresFilters[pSweepParameters.SweepIDPsTable[l_IdpIndx].IDPIndex].IDP;
        }

        /// <summary>
        /// Stores the caller's array as the shared preselector table without copying it, then fills
        /// the derived IDP_Band and IDP_Filter fields of each element in place. The caller's array
        /// therefore sees the decoded fields as well. A null argument throws NullReferenceException
        /// at the loop's Length check.
        /// </summary>
        public static void setPresTable(sPresItemData[] _Data)
        {
            m_PresFilters = _Data;

            for (int i = 0; i < (m_PresFilters.Length); i++)
            {
                // Keeps the low 11 bits. Example: IDP 6149 (0x1805) & 0x7FF gives band 5.
                m_PresFilters[i].IDP_Band = (UInt16)(m_PresFilters[i].IDP & BandMask);
                // For the same IDP 6149, shifting right by 11 gives 3, and masking with 0x1F keeps
                // it 3, which is PRES_FILT_LPF320. Filter codes 12 to 31 fit the mask but give an
                // ePresIDPFilter value with no named member.
                m_PresFilters[i].IDP_Filter = (ePresIDPFilter)((m_PresFilters[i].IDP >> IDPBitShift) & FilterMask);
            }
        }

        /// <summary>
        /// Stores the caller's array as the shared IF table and sorts it in place, so the caller's
        /// array is reordered too.
        /// </summary>
        public static void setIFTable(sIFItemDataWP1[] _Data)
        {
            m_IF2TableWP1 = _Data;
            // The Comparison target is the sIFItemDataWP1 overload of CompareIFItemValueByFreqAsc,
            // giving ascending freqHz. Array.Sort is not stable, so entries with equal freqHz may
            // come out in any order.
            Array.Sort(m_IF2TableWP1, CompareIFItemValueByFreqAsc);
        }

        /// <summary>
        /// Returns 1, 0 or -1 for ascending freqHz order. It uses explicit comparisons rather than
        /// subtraction, so the sign is correct even for large differences between doubles.
        /// </summary>
        protected static int CompareIFItemValueByFreqAsc(sIFItemDataWP1 A, sIFItemDataWP1 B)
        {
            if (A.freqHz > B.freqHz)
                return 1;
            if (A.freqHz == B.freqHz)
                return 0;
            return -1;
        }

        /// <summary>
        /// Inverts the usual sign so that larger IDP values sort first. Example: IDP 7 against 9
        /// returns 1, which places 9 before 7.
        /// </summary>
        protected static int CompareIFItemValueByIDPDesc(sIFItemDataWP1 A, sIFItemDataWP1 B)
        {
            if (A.IDP < B.IDP)
                return 1;
            if (A.IDP == B.IDP)
                return 0;
            return -1;
        }

        /// <summary>
        /// Ascending IDP order for band entries that carry the IDP value directly rather than an
        /// index into m_PresFilters.
        /// </summary>
        protected static int CompareIFItemValueByIDPAsc(sSweepIDPnoIndexedBand A, sSweepIDPnoIndexedBand B)
        {
            if (A.IDP > B.IDP)
                return 1;
            if (A.IDP == B.IDP)
                return 0;
            return -1;
        }

        /// <summary>
        /// Overload for sSweepIDPnoIndexedBand that orders by FreqStop ascending; C# picks between
        /// the two overloads by the element type of the array being sorted.
        /// </summary>
        protected static int CompareIFItemValueByFreqAsc(sSweepIDPnoIndexedBand A, sSweepIDPnoIndexedBand B)
        {
            if (A.FreqStop > B.FreqStop)
                return 1;
            if (A.FreqStop == B.FreqStop)
                return 0;
            return -1;
        }



        #endregion SubRoutines


        #region CUDataStructs

        /// <summary>
        /// Two-part hardware version compared lexicographically: A decides first, and B is checked
        /// only when the A values are equal. Both operators dereference their operands, so a null
        /// operand throws NullReferenceException.
        /// </summary>
        public class cCUATVersionHW
        {
            public Int32 A;
            public Int32 B;
            /// <summary>
            /// Example: 2.0 &gt; 1.9 is true because A wins; 1.3 &gt; 1.3 is false, and so is 1.3
            /// &lt; 1.3, so equal versions satisfy neither operator.
            /// </summary>
            public static bool operator >(cCUATVersionHW _A, cCUATVersionHW _B)
            {
                if (_A.A > _B.A)
                    return true;
                if ((_A.A == _B.A) && (_A.B > _B.B))
                    return true;
                return false;
            }

            /// <summary>
            /// Mirror of operator &gt;; C# requires these two operators to be declared together.
            /// </summary>
            public static bool operator <(cCUATVersionHW _A, cCUATVersionHW _B)
            {
                if (_A.A < _B.A)
                    return true;
                if ((_A.A == _B.A) && (_A.B < _B.B))
                    return true;
                return false;
            }

            public override string ToString()
            {
                return string.Format("{0}.{1}", A, B);
            }
        }
        /// <summary>
        /// Four-part software version; ToString renders A.B.C.D, and the &gt;= and &lt;= operators
        /// compare the parts lexicographically from A to D.
        /// </summary>
        public class cCUATVersionSW
        {
            public Int32 A;
            public Int32 B;
            public Int32 C;
            public Int32 D;

            public override string ToString()
            {
                return string.Format("{0}.{1}.{2}.{3}", A, B, C, D);
            }

            public static bool operator >=(cCUATVersionSW a, cCUATVersionSW b)
            {
                Boolean l_flag = true;
                {
                    if (a.A < b.A)
                        l_flag = false;
                    else
                    {
                        // When a.A is greater than b.A, neither branch changes the flag, so the
                        // result stays true and B to D are never read.
                        if (a.A == b.A)
                            if (a.B < b.B)
                                l_flag = false;
                            else
                            {
                                if (a.B == b.B)
                                    if (a.C < b.C)
                                        l_flag = false;
                                    else
                                    {
                                        if (a.C == b.C)
                                            if (a.D < b.D)
                                                l_flag = false;
                                    }
                            }
                    }
                }
                return l_flag;
            }

            public static bool operator <=(cCUATVersionSW a, cCUATVersionSW b)
            {
                Boolean l_flag = true;
                {
                    if (a.A > b.A)
                        l_flag = false;
                    else
                    {
                        if (a.A == b.A)
                            if (a.B > b.B)
                                l_flag = false;
                            else
                            {
                                if (a.B == b.B)
                                    if (a.C > b.C)
                                        l_flag = false;
                                    else
                                    {
                                        if (a.C == b.C)
                                            if (a.D > b.D)
                                                l_flag = false;
                                    }
                            }
                    }
                }
                return l_flag;
            }
        }


        /// <summary>
        /// The constructor creates both parts, so code such as ToString and CopyToWOTempsAndPowers
        /// can dereference CUATHWVersion and CUATSWVersion without null checks.
        /// </summary>
        public class cCUATVersion
        {
            public cCUATVersionHW CUATHWVersion;
            public cCUATVersionSW CUATSWVersion;
            public cCUATVersion()
            {
                CUATHWVersion = new cCUATVersionHW();
                CUATSWVersion = new cCUATVersionSW();
            }
        }

        /// <summary>
        /// A struct that holds class references, so copying an sCUData copies the references: both
        /// copies share the same cCUATVersion and cCUATTemperatures objects.
        /// </summary>
        public struct sCUData
        {
            public eCUATType CUATType;
            public bool CUATControlledByProfile;
            public eCUATConnectType CUATConnectType;
            public string CUATAbbr;
            public cCUATVersion CUATVersion;
            public string CUATAssignedOuterSerialNumber;
            public String CUATSerialNumber;
            public cuInfoSPI CUATSPIObject;
            public cuInfoUART CUATUARTObject;
            public cCUATTemperatures CUATTemperatures;
            public float CUATPowerAVDD;
            public float CUATPowerDVDD;
            public String CUATHASH;
            public UInt32 CUATWorktime;

            public override string ToString()
            {
                return "S/N: " + CUATSerialNumber +
                    " HWVersion: " + CUATVersion.CUATHWVersion.A.ToString() + "." + CUATVersion.CUATHWVersion.B.ToString() +
                    " SWVersion: " + CUATVersion.CUATSWVersion.A.ToString() + "." + CUATVersion.CUATSWVersion.B.ToString() + "." + CUATVersion.CUATSWVersion.C.ToString() + "." + CUATVersion.CUATSWVersion.D.ToString();
            }

            /// <summary>
            /// Produces four td cells, for outer serial, serial, hardware and software version,
            /// with no surrounding tr element, so the caller supplies the row markup.
            /// </summary>
            public string ToHTMLString()
            {
                return "<td>" + CUATAssignedOuterSerialNumber + "</td>" +
                    "<td>" + CUATSerialNumber + "</td>" +
                    "<td>" + CUATVersion.CUATHWVersion.A.ToString() + "." + CUATVersion.CUATHWVersion.B.ToString() + "</td>" +
                    "<td>" + CUATVersion.CUATSWVersion.A.ToString() + "." + CUATVersion.CUATSWVersion.B.ToString() + "." + CUATVersion.CUATSWVersion.C.ToString() + "." + CUATVersion.CUATSWVersion.D.ToString() +
                    "</td>";
            }

        }

        /// <summary>
        /// Values are explicit from cuInfoTypeHet onward: Error 0, Pres 1, Het 3, IF 4, TG 5, SM
        /// 10, ADC12 11, ADC16 12. That makes cuInfoTypeEnumCount 13, which is not the member
        /// count, so it cannot size an array of one entry per member.
        /// </summary>
        public enum cuInfoTypeEnum
        {
            cuInfoTypeError,
            cuInfoTypePres, //241
            cuInfoTypeHet = 3, //243
            cuInfoTypeIF, //244
            cuInfoTypeTG, //245
            cuInfoTypeSM=10,
            cuInfoTypeADC12 = 11,
            cuInfoTypeADC16 = 12,
            cuInfoTypeEnumCount
        }

        /// <summary>
        /// Implicit values 0 to 11 in declaration order, with cuInfoState_OK as 0;
        /// cuInfoStateEnumCount is 12.
        /// </summary>
        public enum cuInfoStateSPIEnum
        {
            cuInfoState_OK,
            cuInfoState_BADVALUE,
            cuInfoState_BADFORMAT,
            cuInfoState_NOOP,
            cuInfoState_BADCRC,
            cuInfoState_BUSY,
            cuInfoState_EXEC_FAIL,
            cuInfoState_SWEEP_NOINIT,
            cuInfoState_SWEEP_UNDERUN,
            cuInfoState_SWEEP_OVERRUN,
            cuInfoState_UNO_SETTING_ERROR,
            cuInfoState_SWEEP_STEP_COUNT_ERROR,
            cuInfoStateEnumCount
        }

        public enum cuInfoGroupEnum
        {
            cuInfoGroupError,
            cuInfoGroupAT,
            cuInfoGroupDT,
            cuInfoGroupAT_B2,
            cuInfoGroupDT_B2,
            cuInfoGroupAT_BM1,
            cuInfoGroupDT_BM1,
            cuInfoGroupEnumCount
        }

        /// <summary>
        /// Pack = 1 with sequential layout removes all padding, so each of these SPI structs has a
        /// fixed byte size: cuSnSPI is 28 bytes, seven 4-byte uints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct cuSnSPI
        {
            public fixed uint uid_mcu[7];
        }

        /// <summary>
        /// 16 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct cuHashSPI
        {
            public fixed byte b[16];
        }

        /// <summary>
        /// Five single bytes, so 5 bytes; only a minor hardware number is present in this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cuVersionSPI
        {
            public byte hw_minor;
            public byte sw_major;
            public byte sw_minor;
            public byte sw_subminor;
            public byte sw_build;
        }

        /// <summary>
        /// Seven 4-byte floats in declared order, 28 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cuTempSPI
        {
            public float t1;
            public float t2;
            public float t3;
            public float t4;
            public float tUNO1;
            public float tUNO2;
            public float tCPU;
        }

        /// <summary>
        /// Two floats, 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cuPowerSPI
        {
            public float avdd;
            public float dvdd;
        }


        /// <summary>
        /// Fields are laid out back to back in declared order: four bytes, sn 28, version 5, hash
        /// 16, temp 28, power 8 and a 4-byte worktime, 93 bytes in all. Reordering fields or
        /// changing any type shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cuInfoSPI
        {
            // Types: 1 - presselector, 3 - het, 4 - if, 5 - trafgen
            public byte group;
            // described in cgGroupType_m
            public byte type;
            public byte mode;
            // set for device popup status       
            public byte state;
            // unique address (number) cCUATModeEnum
            public cuSnSPI sn;
            // device serial number cuSnSPI
            public cuVersionSPI version;
            // hardware and firmware version cuVersionSPI
            public cuHashSPI hash;
            // device password cuHashSPI
            public cuTempSPI temp;
            // temperature
            public cuPowerSPI power;
            // power
            public UInt32 worktime;
            // uptime

        }

        /// <summary>
        /// Same fixed 7-uint block as cuSnSPI, but without a StructLayout attribute.
        /// </summary>
        public struct cuSnUART
        {
            public unsafe fixed uint uid_mcu[7];
        }

        /// <summary>
        /// Unlike cuHashSPI, this holds a reference to a separate byte array rather than inline
        /// bytes, so the struct's size does not include the hash and a default value has a null
        /// array.
        /// </summary>
        public struct cuHashUART
        {
            public byte[] b;
        }

        public struct cuVersionUART
        {
            public byte hw_minor;
            public byte sw_major;
            public byte sw_minor;
            public byte sw_subminor;
            public byte sw_build;
        }


        public struct cuTempUART
        {
            public float t1;
            public float t2;
            public float t3;
            public float t4;
            public float tUNO1;
            public float tUNO2;
            public float tCPU;
        };

        public struct cuPowerUART
        {
            public float avdd;
            public float dvdd;
        }

        /// <summary>
        /// For UART only the port name is kept; the UART status structs above are not embedded
        /// here.
        /// </summary>
        public struct cuInfoUART
        {
            public String connectionPort;
        }


        public class cCUATTemperatureStruct
        {
            public Int32 Code;
            public Double Voltage;
            public Double Temperature;
        }

        /// <summary>
        /// The constructor creates all seven readings, so they are non-null on a new object;
        /// worktime starts at 0.
        /// </summary>
        public class cCUATTemperatures
        {
            public cCUATTemperatureStruct T1;
            public cCUATTemperatureStruct T2;
            public cCUATTemperatureStruct T3;
            public cCUATTemperatureStruct T4;

            public cCUATTemperatureStruct TUNO1;
            public cCUATTemperatureStruct TUNO2;
            public cCUATTemperatureStruct TCPU;

            public int worktime;

            public cCUATTemperatures()
            {
                T1 = new cCUATTemperatureStruct();
                T2 = new cCUATTemperatureStruct();
                T3 = new cCUATTemperatureStruct();
                T4 = new cCUATTemperatureStruct();

                TUNO1 = new cCUATTemperatureStruct();
                TUNO2 = new cCUATTemperatureStruct();
                TCPU = new cCUATTemperatureStruct();
            }

        }

        public class cCUATPower
        {
            public Boolean Valid;
            public Double Voltage;
            public Double Power;

        }

        /// <summary>
        /// PowersArrayLength is copied from the constant once, in the constructor; changing it
        /// later does not resize PowersArray.
        /// </summary>
        public class cCUATPowers
        {
            public const int PowersArrayLengthConst = 4;
            public int PowersArrayLength;
            public cCUATPower[] PowersArray;

            /// <summary>
            /// Each of the four slots gets its own cCUATPower marked invalid with zero voltage and
            /// power, so no slot is null after construction.
            /// </summary>
            public cCUATPowers()
            {
                PowersArrayLength = PowersArrayLengthConst;
                PowersArray = new cCUATPower[PowersArrayLength];
                for (int i = 0; i < PowersArrayLength; i++)
                {
                    PowersArray[i] = new cCUATPower();
                    PowersArray[i].Valid = false;
                    PowersArray[i].Voltage = 0;
                    PowersArray[i].Power = 0;
                }
            }
        }

        /// <summary>
        /// The per-instance device record; the constructor of APCUsCommonRoutines fills its
        /// version, temperature and power objects.
        /// </summary>
        public class cCUATData
        {
            public eCUATType CUATType;
            public eCUATState CUATState;
            public cCUATVersion CUATVersion;
            public String CUATSerialNumber;
            public String CUATAssignedOuterSerialNumber;
            public cCUATTemperatures CUATTemperatures;
            public cCUATPowers CUATPowers;
            public String CUATHASH;

            public Int32 DAC0;
            public Int32 DAC1;
            public Int32 DAC2;
            public Int32 DAC3;
            public Int32 DAC4;
            public Int32 DAC5;
            public Int32 DAC6;
            public Int32 DAC7;
            public Int32 ADC0;
            public Int32 ADC1;

            /// <summary>
            /// Copies every field except CUATTemperatures and CUATPowers into pTo. pTo's
            /// temperatures and powers are left as they were, and pTo must already have non-null
            /// CUATVersion, CUATHWVersion and CUATSWVersion.
            /// </summary>
            public void CopyToWOTempsAndPowers(ref cCUATData pTo)
            {
                pTo.CUATType = CUATType;
                pTo.CUATState = CUATState;
                // The version is copied number by number into pTo's existing objects, not by
                // sharing the reference, so later changes to this record's version do not show in
                // pTo.
                pTo.CUATVersion.CUATHWVersion.A = CUATVersion.CUATHWVersion.A;
                pTo.CUATVersion.CUATHWVersion.B = CUATVersion.CUATHWVersion.B;
                pTo.CUATVersion.CUATSWVersion.A = CUATVersion.CUATSWVersion.A;
                pTo.CUATVersion.CUATSWVersion.B = CUATVersion.CUATSWVersion.B;
                pTo.CUATVersion.CUATSWVersion.C = CUATVersion.CUATSWVersion.C;
                pTo.CUATVersion.CUATSWVersion.D = CUATVersion.CUATSWVersion.D;
                // Strings are immutable, so sharing their references here is the same as copying
                // their values.
                pTo.CUATSerialNumber = CUATSerialNumber;
                pTo.CUATAssignedOuterSerialNumber = CUATAssignedOuterSerialNumber;
                pTo.CUATHASH = CUATHASH;
                pTo.DAC0 = DAC0;
                pTo.DAC1 = DAC1;
                pTo.DAC2 = DAC2;
                pTo.DAC3 = DAC3;
                pTo.DAC4 = DAC4;
                pTo.DAC5 = DAC5;
                pTo.DAC6 = DAC6;
                pTo.DAC7 = DAC7;
                pTo.ADC0 = ADC0;
                pTo.ADC1 = ADC1;
            }
        }

        public enum eCUATType
        {
            modTypeError,
            modPres,
            modYig,
            modHet,
            modInfreq,
            modSweep,
            modShelfManager,
            modTypeQuantity
        }

        /// <summary>
        /// Implicit values 0 to 2, with None as 0, so a default value means no connection type.
        /// </summary>
        public enum eCUATConnectType
        {
            modConnTypeNone,
            modConnTypeUART,
            modConnTypeSPI,
            _modConnTypeCount
        }

        public enum eCUATState
        {
            modStateError,
            modOk,
            modOvrCrnt,
            modOvrTemp
        }
        #endregion CUDataStructs

        #region Mode Structs And Enums

        public enum eHetStatExtRefIn
        {
            statExtRefInOff,
            statExtRefInOn,
            statExtRefInAuto,
            enum_count
        }

        public enum eHetRefOut1
        {
            refOut1Off,
            refOut1On,
            enum_count

        }

        public enum eHetLocker1
        {
            lockerNotLock1,
            lockerLocked1,
            enum_count

        }

        public enum eHetLocker2
        {
            lockerNotLock2,
            lockerLocked2,
            enum_count

        }
        
        

        // предселектор
        public enum ePresTstIn
        {
            tstinoff,
            tstinon,
            enum_count
        }

        public enum ePresTstOut
        {
            tstoutoff,
            tstouton,
            enum_count
        }

        public enum ePresLn4g
        {
            ln4goff,
            ln4gon,
            enum_count
        }

        public enum ePresLn40g
        {
            ln40goff,
            ln40gon,
            enum_count
        }

        public enum ePresFilterState
        {
            off,
            on,
            enum_count
        }

        /// <summary>
        /// Declared in the same order as ePresIDPFilter only up to filt1624 (value 9). From 10
        /// onward they differ: here 10 is filt2239, there 10 is PRES_FILT_YG30M. A numeric cast
        /// between the two enums therefore matches names only for values 0 to 9.
        /// </summary>
        public enum ePresFilter
        {
            none,
            filtbypass,
            filt30mhz,
            filtlp320,
            filtlp160480,
            filtlp320640,
            filtlp480800,
            filtlp6401200,
            filt1018,
            filt1624,
            filt2239,
            filt48,
            filt812,
            filt1221,
            filt2140,
            yig30m,
            yig200m,
            enum_count
        }

        /// <summary>
        /// The static mPresParameters holds a default of this struct, so every enum field starts at
        /// its 0 member, such as tstinoff, ln4goff or none.
        /// </summary>
        public struct sPresParameters
        {
            public ePresTstIn mPresTstIn;
            public ePresTstOut mPresTstOut;
            public ePresLn4g mPresLn4g;
            public ePresLn40g mPresLn40g;
            public ePresFilterState mPresFilterState;
            public ePresFilter mPresFilter;
            /// <summary>
            /// Механический аттенюатор 0-31,5 с шагом 0,5 дБ. Внешний диапазон значений (0-63 - 0-31,5)
            /// </summary>
            public Int32 mPresMechAtt; //0-63
        }


        // гетеродин
        public enum eHetNumber
        {
            /// <summary>
            /// Numbering starts at 1, so there is no 0 member, and enum_count is 3 rather than the
            /// member count.
            /// </summary>
            hetFirst = 1,
            hetSecond = 2,
            enum_count = 3
        }

        public enum eHetRefIn2
        {
            refIn2Off,
            refIn2On,
            enum_count
        }

        public enum eHetThird
        {
            thirdOff,
            thirdOn,
            enum_count
        }

        public enum eHetMix
        {
            mixInt,
            mixExt,
            enum_count
        }

        public enum eHetRefOut
        {
            refoutoff,
            refouton,
            enum_count
        }

        public enum eHetRefOutFreq100
        {
            refoutfreq10,
            refoutfreq100,
            enum_count
        }

        public enum eHetEXTRefIn
        {
            extrefinoff,
            extrefinon,
            extrefinauto,
            enum_count
        }

        public struct sHetParameters
        {
            public eHetThird mHetThird;
            public eHetMix mHetMix;
            public eHetRefOut mHetRefOut;
            public eHetRefOutFreq100 mHetRefOutFreq100;
            public eHetEXTRefIn mHetEXTRefIn;
            public int mHetEXTRefInFreq;
            public UInt32 mHetLockTime;
            public UInt32 mHetPauseTime;
            public UInt32 mHetOscDP1;
            public UInt32 mHetOscDP2;
            public eHetRefOut1 mHetRefOut1;
            public eHetStatExtRefIn mHetStatExtRefIn;
            public eHetRefIn2 mHetRefIn2;
            public eHetLocker1 mHetLocker1;
            public eHetLocker2 mHetLocker2;
        }


        // Состояние СМ
        public enum eCalPwrSw
        {
            PwrSwOff,
            PwrSwInt,
            PwrSwExt,
            enum_count
        }

        public enum eCalSNSPrsnt
        {
            SNSNotPrsnt,
            SNSPrsnt,
            enum_count
        }

        public enum eCalSNSCurInt
        {
            SNSNotCurInt,
            SNSCurInt,
            enum_count
        }

        public enum eCalSNSPower
        {
            SNSPowerOff,
            SNSPowerOn,
            enum_count
        }

        public enum eCalSpdt1
        {
            Spdt1Off,
            Spdt1On,
            enum_count
        }

        public enum eCalSpdt2
        {
            Spdt2Off,
            Spdt2On,
            enum_count
        }

        public enum eCalLed
        {
            LedOff,
            LedRed,
            LedGreen,
            LedYellow,
            enum_count
        }

        /// <summary>
        /// The static mSMParameters starts as a default of this struct: all enums at their 0
        /// members (off or LedOff), flags false and mCalGenMPR50Level 0.
        /// </summary>
        public struct sSMParameters
        {
            public eCalPwrSw mCalPwrSw;
            public eCalSpdt1 mCalSpdt1;
            public eCalSpdt2 mCalSpdt2;
            public eCalLed mCalLed1;
            public eCalLed mCalLed2;
            public eCalLed mCalLed3;
            public eCalLed mCalLed4;
            public eCalLed mCalLed5;
            public Boolean mCalSNSPower;
            public Boolean mCalSNSPrsnt;
            public Boolean mCalSNSCurInt;
            public double mCalGenMPR50Level;
        }

        public enum eCUATMode
        {
            modModeManual,
            modModeSweep,
            modModeError
        }

        // ИБ
        public enum eIF_CISPR
        {
            /// <summary>
            /// Values follow declaration order, not the number in the name: CISPR_120 is 0,
            /// CISPR_1000 is 1, CISPR_OFF is 2 and CISPR_10 is 3. The reset routine selects
            /// CISPR_OFF.
            /// </summary>
            CISPR_120,
            CISPR_1000,
            CISPR_OFF,
            CISPR_10,
            enum_count
        }

        public enum eIF_Filter10_12MHz
        {
            Filter10_12MHz_Off,
            Filter10_12MHz_On,
            enum_count
        }

        public enum eIF_LogAmp
        {
            LogAmp_Off,
            LogAmp_On,
            enum_count
        }

        public enum eIF_LogAmpEnv
        {
            LogAmpEnv_Off,
            LogAmpEnv_On,
            enum_count
        }

        public enum eIF_IF3Plug
        {
            IF3Plug_Off,
            IF3Plug_On,
            enum_count
        }

        public enum eIF_Mixer
        {
            Mixer_INT,
            Mixer_EXT,
            enum_count
        }

        public enum eIF_TractAmp
        {
            TrLow,
            TrHigh,
            enum_count
        }

        public enum eIF_InpMix
        {
            SwMixLow,
            SwMixHigh,
            enum_count
        }

        public enum eIF_BPFFilter
        {
            BPF02,
            BPF05,
            BPF06,
            BPF08,
            enum_count
        }

        public enum eIF_Mdc10
        {
            Mdc10_Off,
            Mdc10_On,
            enum_count
        }
        /// <summary>
        /// setPresTable fills IDP_Filter by casting a 5-bit code to this enum; only codes 0 to 11
        /// have names.
        /// </summary>
        public enum ePresIDPFilter
        {
            PRES_FILT_NONE,
            PRES_FILT_LOWBAND_BYPASS,
            PRES_FILT_IF30MHZ,
            PRES_FILT_LPF320,
            PRES_FILT_F160480,
            PRES_FILT_F320640,
            PRES_FILT_F480800,
            PRES_FILT_F6401200,
            PRES_FILT_F1018,
            PRES_FILT_F1624,
            PRES_FILT_YG30M,
            PRES_FILT_YG200M
        };
        /// <summary>
        /// A class, so the static mSweepParameters is one shared object; passing it by reference or
        /// value gives callers the same instance to modify.
        /// </summary>
        public class sSweepParameters
        {
            public eCUATMode Mode;

            public byte MechAtt;

            public eIF_CISPR CISPR;
            public eIF_Filter10_12MHz Filter10_12MHz;
            public eIF_LogAmp LogAmp;
            public eIF_LogAmpEnv LogAmpEnv;
            public eIF_IF3Plug IF3Plug;
            public eIF_Mixer Mixer;
            public eIF_TractAmp TractAmp;
            public eIF_InpMix InpMix;
            public eIF_BPFFilter BPFFilter;

            public Double FreqStart;
            public Double FreqStop;
            public Double FreqStep;
            public UInt64 FreqStepCnt;

            public Boolean Het3On;
            public Boolean Bypass30MHz;
            public Boolean BypassLowNoise;
            public Boolean LowBandBypass;
            public Boolean Ln4G;
            public Boolean Ln40G;
            public Boolean YIG0;
            public Boolean YIG1;

            public Double IF_Att3_TSP;
            public Double IF_DigAtt_TSP;
            public Double IF_Att3;
            public Double IF_DigAtt;
            public eIF_Mdc10 IF_MDC10Amp;

            /// <summary>
            /// Each entry's IDPIndex is an index into m_PresFilters, not an IDP value.
            /// GetIDPByIntegerFreq scans this table in order and stops at the first entry whose
            /// FreqStop is at least the rounded frequency.
            /// </summary>
            public sSweepIDPBand[] SweepIDPsTable;

            public Double Att2_Min;
            public Double Att2_Max;
            public Double Att2_Offset;

            public Boolean IF2_REAR;
            public Boolean IF3_REAR;
            public Boolean IFX_AutoMode;
            public ePresTstIn PresTstIn;
            public ePresTstOut PresTstOut;
            public eHetThird HetThird;
            public eHetMix HetMix;
            public eHetRefOut HetRefOut;
            public eHetRefOutFreq100 HetRefOutFreq100;
            public eHetEXTRefIn HetEXTRefIn;
            public Int32 HetEXTRefInFreq;
            public UInt32 HetLockTime;
            public UInt32 HetPauseTime;

            /// <summary>
            /// The NG UFP64 fields are created in the constructor, and
            /// APCUCommonRoutinesResetStructs later zeroes their intValue rather than replacing
            /// them.
            /// </summary>
            public Gamma.KernelHelpers.UFP64 NGSubspanStartFreq;
            public Gamma.KernelHelpers.UFP64 NGSubspanFreqStep;
            public UInt32 NGSubspanStepCount;
            public UInt32 NGNextFreqIndex;
            public UInt32 NGNextIDP;


            //Следующая подзона
            public Gamma.KernelHelpers.UFP64 NGSubspanStopFreq;
            public Gamma.KernelHelpers.UFP64 NGSubspanCurrentNextFreq;
            public UInt32 NGSubspanStepCounter;
            public UInt32 NGSubspanStepReturnedCounter;
        }
        #endregion Mode Structs And Enums

        #region IF tables

        public struct sIFItemData
        {
            public double freqHz;
            public int inter_step_kHz;
            public int dac0;
            public int dac1;
            public int dac2;
            public int dac3;
            public int att2;
        };

        /// <summary>
        /// Element type of the IF table; setIFTable sorts these ascending by freqHz.
        /// </summary>
        public struct sIFItemDataWP1
        {
            public uint IDP;
            public double freqHz;
            public int inter_step_kHz;
            public int dac0;
            public int dac1;
            public int att2;
            // wp1 
            public double P1;
        };
        #endregion IF tables

        #region pres library

      
        /// <summary>
        /// IDP is read from the source table; IDP_Filter and IDP_Band are filled in by setPresTable
        /// by splitting the IDP bits.
        /// </summary>
        public struct sPresItemData
        {
            public uint IDP;
            public double freqBandStart;
            public double freqBandEnd;
            public Int32 dac0;
            public Int32 dac1;
            public Int32 dac2;
            public Int32 dac3;
            public ePresIDPFilter IDP_Filter;
            public UInt16 IDP_Band;
        };

        public struct sLNItemData
        {
            public UInt32 LNStartIDI;
            public double LNFreqStart;
            public double LNFreqEnd;
        };

        #endregion pres library

        #region CPU Commands

        
        /// <summary>
        /// Codes are explicit and not contiguous, so neither a member's position nor the member
        /// count tells its value; CMDCODE_DUMMY is 0xff.
        /// </summary>
        public enum eCUATCmdCode : int
        {
            CMDCODE_DUMMY = 0xff,
            CMDCODE_SPI_ECHO = 103,


            CMDCODE_SETINIT = 80,
            CMDCODE_SETRUN = 81,
            CMDCODE_SETIDLE = 82,
            CMDCODE_SETTEST = 83,
            CMDCODE_GETSTATUS = 84,
            CMDCODE_SETRTC = 85,
            CMDCODE_GETSN = 86,
            CMDCODE_GETNAME = 87,
            CMDCODE_VER = 88,
            CMDCODE_GETERRORS = 89,
            CMDCODE_ERASEERRORS = 90,
            CMDCODE_SETUPDATE = 91,

            CMDCODE_FREQ = 5,
            CMDCODE_MODE = 6,
            CMDCODE_SETIDP = 7,

            CDMCODE_GET_ANSTATUS = 96,
            CMDCODE_GET_POWER = 97,
            CMDCODE_GET_T = 98,

            CMDCODE_SETDAC = 101,
            CMDCODE_DDS = 102,
            

            CMDCODE_ATT = 65,
            CMDCODE_PRES = 66,
            CMDCODE_GET_PRES_STS = 67,
            CMDCODE_SET_YIG = 68,
            CMDCODE_SET_ATT0 = 72,
            CMDCODE_SET_IF = 73,
            CMDCODE_GET_ATT0 = 104,
            CMDCODE_GET_IFSTS = 105,
            CMDCODE_ATT2SHIFT = 106,

            CMDCODE_SETHET = 76,
            CMDCODE_GETHET = 108,

            //UNO
            CMDCODE_UNO = 77,
            CMDCODE_GETUNO = 109,
            CMDCODE_SETUNOMIX = 78,
            CMDCODE_GETUNOMIX = 110,
            CMDCODE_SETUNOON = 79,
            CMDCODE_GETUNOON = 111,

            CMDCODE_SETREARIO = 74,
            CMDCODE_GETREARIO = 75,

            CMDCODE_SETDATA = 32,
            CMDCODE_GETDATASIZES = 33,
            CMDCODE_GETDATANAME = 34,
            CMDCODE_GETDATANAMEMSK = 35,
            CMDCODE_GETDATA = 36,
            CMDCODE_ERASEDATA = 37,
            CMDCODE_ERASEDATAMSK = 38,
            CMDCODE_GETDATASIZESMSK = 39,

            CMDCODE_SETIF3DATA = 40,
            CMDCODE_GETIF3DATA = 41,
            CMDCODE_SETFPDATA = 42,
            CMDCODE_GETFPDATASIZE = 43,
            CMDCODE_GETFPDATA = 44,
            CMDCODE_ERSFPDATA = 45,

            CMDCODE_FLUSH = 46,

            CMDCODE_SETHASH = 16,
            CMDCODE_GETHASH = 17,

            CMDCODE_SETOSCDP = 18,
            CMDCODE_GETOSCDP = 19,
            CMDCODE_STOREVALUEOSCDP = 20,

            CMDCODE_WRITEI2C = 48,
            CMDCODE_READI2C = 49,
            CMDCODE_READI2C_RPTD = 50,

            CMDCODE_TEST_SETOUT = 53,
            CMDCODE_TEST_GETOUT = 54,

            CMDCODE_TESTLVDS_START = 51,
            CMDCODE_TESTLVDS_GETRES = 52,

            CMDCODE_SETCLOCK = 55,
            CMDCODE_GETCLOCKSTATUS = 56,

            CMDCODE_SWEEPINIT = 129,
            CMDCODE_SUBSPAN_START = 130,
            CMDCODE_SUBSPAN_POINT = 131,
            CMDCODE_SPAN_GETSTATUS = 132,

            CMDCODE_GET_HELP = 127,
            CMDCODE_ECHO = 126
        }

        public enum eHetCommand
        {
            hetCmdSetStruct,
            hetCmdSetRearIO,
            hetCmdSetRearOut,
            hetCmdGetRearIO,
            hetCmdSetHetOut,
            hetCmdGetHet,
            hetCmdSetOscDP,
            hetCmdGetOscDP,
            hetCmdStoreValueOscDP,
            enum_count
        }

        /// <summary>
        /// Implicit values 0 and 1.
        /// </summary>
        public enum eHetOscDPTarget
        {
            oscDPTargetEEMEM,
            oscDPTargetRDAC,
            enum_count
        }

        public enum ePresCommand
        {
            presCmdPresstat,
            presCmdPres,
            presCmdMechatt,
            enum_count
        }

        public enum eSMCommand
        {
            cmdSMCalSetState,
            cmdSMCalSetStateOut,
            cmdSMCalGetState,
            enum_count
        }

        /// <summary>
        /// Protected, so it is visible only inside this class and its subclasses.
        /// </summary>
        protected enum eCommandList
        {
            clNone,
            clMode,
            clNextfreq,
            clStatus,
            clSetRearIO,
            clGetRearIO,
            clNGSpanInit,
            clNGSubspanSet,
            clNGSubspanNextFreq,
            clNGSubspanGetState,
            clCUATSpiProtocol,
            enum_count
        }

       
        // Вызывается всеми
        public void APCUCommonRoutinesResetStructs()
        {
            // Resets the shared static sweep records to fixed starting values. Both targets are
            // static, so a call from any instance resets them for all. Fields not assigned below
            // keep their previous values: Mode, LogAmpEnv, TractAmp, InpMix, BPFFilter, the IF
            // attenuation fields, SweepIDPsTable, the Att2 fields, NGSubspanStepReturnedCounter,
            // NGMachineStartFreq and NGMachineStopFreq, and the NGNext selection fields of
            // mSweepSupportParameters.
            mSweepParameters.Bypass30MHz = false;
            mSweepParameters.BypassLowNoise = false;
            mSweepParameters.CISPR = eIF_CISPR.CISPR_OFF;
            mSweepParameters.Filter10_12MHz = eIF_Filter10_12MHz.Filter10_12MHz_Off;
            mSweepParameters.FreqStart = 0;
            mSweepParameters.FreqStop = 0;
            mSweepParameters.FreqStep = 0;
            mSweepParameters.FreqStepCnt = 0;
            mSweepParameters.Het3On = false;
            mSweepParameters.IF3Plug = eIF_IF3Plug.IF3Plug_Off;
            mSweepParameters.Ln4G = false;
            mSweepParameters.Ln40G = false;
            mSweepParameters.LogAmp = eIF_LogAmp.LogAmp_Off;
            mSweepParameters.LowBandBypass = false;
            mSweepParameters.MechAtt = 0;
            mSweepParameters.Mixer = eIF_Mixer.Mixer_INT;
            mSweepParameters.YIG0 = false;
            mSweepParameters.YIG1 = false;
            mSweepParameters.IF2_REAR = false;
            mSweepParameters.IF3_REAR = false;
            // Unlike the flags above it, IFX_AutoMode is reset to true.
            mSweepParameters.IFX_AutoMode = true;

            mSweepParameters.PresTstIn = APCUsCommonRoutines.ePresTstIn.tstinoff;
            mSweepParameters.PresTstOut = APCUsCommonRoutines.ePresTstOut.tstoutoff;
            mSweepParameters.HetThird = APCUsCommonRoutines.eHetThird.thirdOff;
            mSweepParameters.HetMix = APCUsCommonRoutines.eHetMix.mixInt;
            mSweepParameters.HetRefOut = APCUsCommonRoutines.eHetRefOut.refoutoff;
            mSweepParameters.HetRefOutFreq100 = APCUsCommonRoutines.eHetRefOutFreq100.refoutfreq10;
            mSweepParameters.HetEXTRefIn = APCUsCommonRoutines.eHetEXTRefIn.extrefinoff;
            mSweepParameters.HetEXTRefInFreq = 10;
            mSweepParameters.HetLockTime = 1000;
            mSweepParameters.HetPauseTime = 1;

            // Writes through the existing UFP64 objects created in the constructor rather than
            // replacing them.
            mSweepParameters.NGSubspanStartFreq.intValue = 0;
            mSweepParameters.NGSubspanFreqStep.intValue = 0;
            mSweepParameters.NGSubspanStepCount = 0;
            mSweepParameters.NGNextFreqIndex = 0;
            mSweepParameters.NGNextIDP = 0;

            mSweepParameters.NGSubspanStopFreq.intValue = 0;
            mSweepParameters.NGSubspanCurrentNextFreq.intValue = 0;
            mSweepParameters.NGSubspanStepCounter = 0;

            // NGTemperatureIndex is reset to 20, not to 0; NGNextTemperatureIndex is left
            // unchanged.
            mSweepSupportParameters.NGFeedbackFlag = 0;
            mSweepSupportParameters.NGTemperatureIndex = 20;
            mSweepSupportParameters.NGNextStartFreq.intValue = 0;
            mSweepSupportParameters.NGNextStopFreq.intValue = 0;
        }


        #region Sweep support structures

        public enum eCommonNGFeedbackFlag
        {
            NGFeedbackFlagOff,
            NGFeedbackFlagOn,
            enum_count


        }

        // RS1014 Поддержка АПЧ
        public struct sSweepSupportParameters
        {
            /// <summary>
            /// Held in the static mSweepSupportParameters; the reset routine clears NGFeedbackFlag
            /// and zeroes the NGNext start and stop frequencies.
            /// </summary>
            public byte NGFeedbackFlag;
            public Gamma.KernelHelpers.UFP64 NGMachineStartFreq;
            public Gamma.KernelHelpers.UFP64 NGMachineStopFreq;
            public SByte NGTemperatureIndex;
            public Gamma.KernelHelpers.UFP64 NGNextStartFreq;
            public Gamma.KernelHelpers.UFP64 NGNextStopFreq;
            public SByte NGNextTemperatureIndex;
            public UInt32 NGNextIDP;
            public Boolean NGNextLn4G;
            public Boolean NGNextLn40G;
            public Boolean NGNextYIG0;
            public Boolean NGNextYIG1;
        }

        /// <summary>
        /// IDPIndex points into m_PresFilters; GetIDPByIntegerFreq reads these entries.
        /// </summary>
        public struct sSweepIDPBand
        {
            public double FreqStop;
            public UInt32 IDPIndex;
        }

        /// <summary>
        /// Holds an IDP value directly rather than an index; the two protected comparers order
        /// these by IDP or by FreqStop.
        /// </summary>
        public struct sSweepIDPnoIndexedBand
        {
            public double FreqStop;
            public UInt32 IDP;
        }


        #endregion Sweep support structures

        #region SPI support structures

        /// <summary>
        /// Values start at 1, so a default sCUATSpiProtocolRequest has feedback 0, which matches no
        /// named mode unless it is set explicitly.
        /// </summary>
        public enum eSpiProtocolTransferMode
        {
            SpiProtocolTransferModeFeedbackSkip = 1,
            SpiProtocolTransferModeStatusOnly = 2,
            SpiProtocolTransferModeStatusAndData = 3,
        };

        /// <summary>
        /// stepCount is a UInt16, so it holds at most 65,535.
        /// </summary>
        public struct sCUATStatusData
        {
            public UInt16 stepCount;
            public eCUATType cuType;
            public byte currentMode;
            public eCUATCmdCode cmdCode;
            public byte operationStatus;
            public byte wakeDatasize;

        }

        /// <summary>
        /// dataArray is a reference, so copying the request struct shares the same byte array
        /// between copies.
        /// </summary>
        public struct sCUATSpiProtocolRequest
        {
            public eCUATType cuType;
            public eCUATCmdCode cmdCode;
            public eSpiProtocolTransferMode feedback;
            public UInt32 cmdTimeoutMs;
            public byte[] dataArray;
        }

        /// <summary>
        /// The status block and a separate cmdCode sit side by side; status also carries a cmdCode
        /// of its own.
        /// </summary>
        public struct sCUATSpiProtocolResponse
        {
            public sCUATStatusData status;
            public eCUATCmdCode cmdCode;
            public byte[] dataArray;
        }

        #endregion SPI support structures
        #endregion CPU Commands

    }
}
