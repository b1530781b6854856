using System;
using System.Runtime.InteropServices;

namespace DALVIRA.HWManagers.XDMAManager
{

    /// <summary>
    /// Enum for selection work Path with data from Adc
    /// </summary>
    public enum DspWorkMode
    {
        /// <summary>
        /// The default value. It selects neither path.
        /// </summary>
        DspUndefinedMode = 0,
        /// <summary>
        /// In FFT mode data get from "pNcongen -> pDecimFirFilter -> tpFir -> pAbsBlock", and data from Ethernet interrupt to memory
        /// </summary>
        DspInFFTmode = 2, // Режим через FFT

        /// <summary>
        /// In TimePath mode data get from "pNcongen -> pDecimFirFilter -> tpNco -> tpFir", and data from USB interrupt to memory
        /// </summary>
        DspInTimePathMode = 1, // Режим мимо FFT

        /// <summary>
        /// The demodulator's names for the same two paths: decomposition goes through the FFT,
        /// processing goes past it.
        /// </summary>
        DspDecompositionMode = DspInFFTmode,
        DspProcessingMode = DspInTimePathMode,
    }

    /// <summary>
    /// Register map of the signal-processing core. The sequential layout with Pack = 4 makes each
    /// field's byte offset equal its register address, and the Hole fields pad the gaps. Any change
    /// to the field sizes or hole counts moves every register after it.
    /// </summary>
    [DspNode]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public unsafe struct DspRegisters
    {

        /// <summary>
        /// The status bit is read with mask 0x2, and 0x1 is written to issue the command.
        /// </summary>
        [DspControl(Offset = 0x00, StatusMask = 0x2, WriteCmd = 0x1)]
        public uint ApCtrl; // control register offset 0x00
        public uint Gie; // global interrupt enable register offset 0x04
        public uint Ier; // IP interrupt enable register offset 0x08
        public uint Isr; // IP interrupt status register offset 0x0C
        [DspRegister(Offset = 0x10)]
        public uint LDspResetAllData; //0'b - soft reset of all cores DSP are applied
        /// <summary>
        /// Every single Hole keeps the 8-byte stride between registers. Each register takes the low
        /// 4 bytes of its slot.
        /// </summary>
        public uint Hole0; //offset = 0x04
        [DspRegister(Offset = 0x18)]
        public uint LTestNcopincData;
        public uint Hole1; //offset = 0x04
        [DspRegister(Offset = 0x20)]
        public uint LTestSelData; //0'b - test signal is supplied from the input of FPGA's DSP code
        public uint Hole2; //offset = 0x04
        [DspRegister(Offset = 0x28)]
        public uint LTestEnaData; //0'b - FPGA internal tests are switched off
        public uint Hole3; //offset = 0x04
        [DspRegister(Offset = 0x30)]
        public uint LAdcSelData; //0'b - input signal of acceptor is supplied from ext.ADC
        public uint Hole4; //offset = 0x04
        [DspRegister(Offset = 0x38)]
        public uint LAdc16Ort0Data;
        public uint Hole5; //offset = 0x04
        [DspRegister(Offset = 0x40)]
        public uint LAdc16Ort1Data;
        /// <summary>
        /// 111 words pad from 0x44 to 0x200: 0x44 + 111 * 4 = 0x200.
        /// </summary>
        public fixed uint Hole6[111]; //offset = 0x1BC
        [DspArray(Offset = 0x200, Size = 0x200)]
        public fixed uint LFiltercorrectorcoeffre[128]; //offset = 0x200
        [DspArray(Offset = 0x400, Size = 0x200)]
        public fixed uint LFiltercorrectorcoeffim[128]; //offset = 0x400
        [DspRegister(Offset = 0x600)]
        public uint LBypassCorrectorData; //0'b - corrector block is switched off
        public uint Hole7; //offset = 0x04
        [DspRegister(Offset = 0x608)]
        public uint LAxisbramctrlData;
        public uint Hole8; //offset = 0x04
        [DspRegister(Offset = 0x610)]
        public uint LNcoftwData;
        public uint Hole9; //offset = 0x04
        [DspRegister(Offset = 0x618)]
        public uint LFilterdecimationData; //0'b - decimation halves a sample rate, 1'b - decimation doubles a sample rate
        public uint Hole10; //offset = 0x04
        [DspRegister(Offset = 0x620)]
        public uint LBypassNcoPlusHbData;
        public uint Hole11; //offset = 0x04
        [DspRegister(Offset = 0x628)]
        public uint LWindowlenghtData;
        public uint Hole12; //offset = 0x04
        [DspRegister(Offset = 0x630)]
        public uint LWindowwtypeData;
        public uint Hole13; //offset = 0x04
        [DspRegister(Offset = 0x638)]
        public uint LBypassWindData;
        /// <summary>
        /// 113 words pad from 0x63C to 0x800: 0x63C + 0x1C4 = 0x800.
        /// </summary>
        public fixed uint Hole14[113]; //offset = 0x1C4
        [DspArray(Offset = 0x800, Size = 0x1D0)]
        public fixed ulong LFiltercoeff[58]; //offset = 0x800
        /// <summary>
        /// 12 words pad from 0x9D0 to 0xA00.
        /// </summary>
        public fixed uint Hole15[12]; //offset = 0x30
        [DspRegister(Offset = 0xA00)]
        public uint LFfteventsData; // FFT finished event
        public uint Hole16; //offset = 0x04
        [DspRegister(Offset = 0xA08)]
        public uint LBypassFftData; // Whether to use the FFT branch (0'b - switch on FFT branch)  
        public uint Hole17; //offset = 0x04
        [DspRegister(Offset = 0xA10)]
        public uint LJesd12StatusData;
        public uint Hole18; //offset = 0x04
        [DspRegister(Offset = 0xA18)]
        public uint LJesd16StatusData;
        public uint Hole19; //offset = 0x04
        [DspRegister(Offset = 0xA20)]
        public uint LBypassAbsData;
        public uint Hole20; //offset = 0x04
        [DspRegister(Offset = 0xA28)]
        public uint LBypassUp8Data; // Skip FirUp8 (0'b - Skip FirUp8 block)
        public uint Hole21; //offset = 0x04
        [DspRegister(Offset = 0xA30)]
        public uint LFilterfarrowData;
        public uint Hole22; //offset = 0x04
        [DspRegister(Offset = 0xA38)]
        public uint LBypassF2Data;
        public uint Hole23; //offset = 0x04
        [DspRegister(Offset = 0xA40)]
        public uint LBypassDown8Data;
        public uint Hole24; //offset = 0x04
        [DspRegister(Offset = 0xA48)]
        public uint LBypassFshiftData; // Дополнительное смещение последнего окна FFT
        public uint Hole25; //offset = 0x04
        [DspRegister(Offset = 0xA50)]
        public uint LBypassTpData; // Whether to use the Time Path (0'b - switch on TP_branch) 
        public uint Hole26; //offset = 0x04
        [DspRegister(Offset = 0xA58)]
        public uint LDemodNcoPincData;
        public uint Hole27; //offset = 0x04
        [DspRegister(Offset = 0xA60)]
        public uint LDemodInvTrueData;
        public uint Hole28; //offset = 0x04
        [DspRegister(Offset = 0xA68)]
        public uint LDemodHbf1NumData; // Number of the 1st filter of demodulator (0'b - 1st filter is used)
        /// <summary>
        /// 101 words pad from 0xA6C to 0xC00: 0xA6C + 0x194 = 0xC00.
        /// </summary>
        public fixed uint Hole29[101]; //offset = 0x194
        [DspArray(Offset = 0xC00, Size = 0x200)]
        public fixed uint LDemodlpfreload[128]; //offset = 0xC00
        [DspRegister(Offset = 0xE00)]
        public uint LDemodFmNormcoeffData; // Fm demodulator channel filter normalization factor
        public uint Hole30; //offset = 0x04
        [DspRegister(Offset = 0xE08)]
        public uint LDemodMuxFmTrueData; // Switch the demodulator in FM mode (0'b - switched off)
        public uint Hole31; //offset = 0x04
        [DspRegister(Offset = 0xE10)]
        public uint LDemodHbf2NumData; // Number of the 2nd filter of demodulator  (0'b - 1st filter is used)
        public uint Hole32; //offset = 0x04
        [DspRegister(Offset = 0xE18)]
        public uint LDemodResetData;
        public uint Hole33; //offset = 0x04
        [DspRegister(Offset = 0xE20)]
        public uint LTpStepRespData;

    };

    /// <summary>
    /// Register map of the demodulator core. Its layout is field for field the same as
    /// DspRegisters, so the two maps must be changed together to keep the same offsets.
    /// </summary>
    [DspNode]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public unsafe struct DspRegistersDemod
    {

        /// <summary>
        /// Same control semantics as DspRegisters: status mask 0x2, write command 0x1.
        /// </summary>
        [DspControl(Offset = 0x00, StatusMask = 0x2, WriteCmd = 0x1)]
        public uint ApCtrl; // control register offset 0x00
        public uint Gie; // global interrupt enable register offset 0x04
        public uint Ier; // IP interrupt enable register offset 0x08
        public uint Isr; // IP interrupt status register offset 0x0C
        [DspRegister(Offset = 0x10)]
        public uint LDspResetAllData; //0'b - soft reset of all cores DSP are applied
        public uint Hole0; //offset = 0x04
        [DspRegister(Offset = 0x18)]
        public uint LTestNcopincData;
        public uint Hole1; //offset = 0x04
        [DspRegister(Offset = 0x20)]
        public uint LTestSelData; //0'b - test signal is supplied from the input of FPGA's DSP code
        public uint Hole2; //offset = 0x04
        [DspRegister(Offset = 0x28)]
        public uint LTestEnaData; //0'b - FPGA internal tests are switched off
        public uint Hole3; //offset = 0x04
        [DspRegister(Offset = 0x30)]
        public uint LAdcSelData; //0'b - input signal of acceptor is supplied from ext.ADC
        public uint Hole4; //offset = 0x04
        [DspRegister(Offset = 0x38)]
        public uint LAdc16Ort0Data;
        public uint Hole5; //offset = 0x04
        [DspRegister(Offset = 0x40)]
        public uint LAdc16Ort1Data;
        /// <summary>
        /// Pads from 0x44 to 0x200, as in DspRegisters.
        /// </summary>
        public fixed uint Hole6[111]; //offset = 0x1BC
        [DspArray(Offset = 0x200, Size = 0x200)]
        public fixed uint LFiltercorrectorcoeffre[128]; //offset = 0x200
        [DspArray(Offset = 0x400, Size = 0x200)]
        public fixed uint LFiltercorrectorcoeffim[128]; //offset = 0x400
        [DspRegister(Offset = 0x600)]
        public uint LBypassCorrectorData; //0'b - corrector block is switched off
        public uint Hole7; //offset = 0x04
        [DspRegister(Offset = 0x608)]
        public uint LAxisbramctrlData;
        public uint Hole8; //offset = 0x04
        [DspRegister(Offset = 0x610)]
        public uint LNcoftwData;
        public uint Hole9; //offset = 0x04
        [DspRegister(Offset = 0x618)]
        public uint LFilterdecimationData; //0'b - decimation halves a sample rate, 1'b - decimation doubles a sample rate
        public uint Hole10; //offset = 0x04
        [DspRegister(Offset = 0x620)]
        public uint LBypassNcoPlusHbData;
        public uint Hole11; //offset = 0x04
        [DspRegister(Offset = 0x628)]
        public uint LWindowlenghtData;
        public uint Hole12; //offset = 0x04
        [DspRegister(Offset = 0x630)]
        public uint LWindowwtypeData;
        public uint Hole13; //offset = 0x04
        [DspRegister(Offset = 0x638)]
        public uint LBypassWindData;
        /// <summary>
        /// Pads from 0x63C to 0x800.
        /// </summary>
        public fixed uint Hole14[113]; //offset = 0x1C4
        [DspArray(Offset = 0x800, Size = 0x1D0)]
        public fixed ulong LFiltercoeff[58]; //offset = 0x800
        public fixed uint Hole15[12]; //offset = 0x30
        [DspRegister(Offset = 0xA00)]
        public uint LFfteventsData; // FFT finished event
        public uint Hole16; //offset = 0x04
        [DspRegister(Offset = 0xA08)]
        public uint LBypassFftData; // Whether to use the FFT branch (0'b - switch on FFT branch)  
        public uint Hole17; //offset = 0x04
        [DspRegister(Offset = 0xA10)]
        public uint LJesd12StatusData;
        public uint Hole18; //offset = 0x04
        [DspRegister(Offset = 0xA18)]
        public uint LJesd16StatusData;
        public uint Hole19; //offset = 0x04
        [DspRegister(Offset = 0xA20)]
        public uint LBypassAbsData;
        public uint Hole20; //offset = 0x04
        [DspRegister(Offset = 0xA28)]
        public uint LBypassUp8Data; // Skip FirUp8 (0'b - Skip FirUp8 block)
        public uint Hole21; //offset = 0x04
        [DspRegister(Offset = 0xA30)]
        public uint LFilterfarrowData;
        public uint Hole22; //offset = 0x04
        [DspRegister(Offset = 0xA38)]
        public uint LBypassF2Data;
        public uint Hole23; //offset = 0x04
        [DspRegister(Offset = 0xA40)]
        public uint LBypassDown8Data;
        public uint Hole24; //offset = 0x04
        [DspRegister(Offset = 0xA48)]
        public uint LBypassFshiftData; // Дополнительное смещение последнего окна FFT
        public uint Hole25; //offset = 0x04
        [DspRegister(Offset = 0xA50)]
        public uint LBypassTpData; // Whether to use the Time Path (0'b - switch on TP_branch) 
        public uint Hole26; //offset = 0x04
        [DspRegister(Offset = 0xA58)]
        public uint LDemodNcoPincData;
        public uint Hole27; //offset = 0x04
        [DspRegister(Offset = 0xA60)]
        public uint LDemodInvTrueData;
        public uint Hole28; //offset = 0x04
        [DspRegister(Offset = 0xA68)]
        public uint LDemodHbf1NumData; // Number of the 1st filter of demodulator (0'b - 1st filter is used)
        /// <summary>
        /// Pads from 0xA6C to 0xC00.
        /// </summary>
        public fixed uint Hole29[101]; //offset = 0x194
        [DspArray(Offset = 0xC00, Size = 0x200)]
        public fixed uint LDemodlpfreload[128]; //offset = 0xC00
        [DspRegister(Offset = 0xE00)]
        public uint LDemodFmNormcoeffData; // Fm demodulator channel filter normalization factor
        public uint Hole30; //offset = 0x04
        [DspRegister(Offset = 0xE08)]
        public uint LDemodMuxFmTrueData; // Switch the demodulator in FM mode (0'b - switched off)
        public uint Hole31; //offset = 0x04
        [DspRegister(Offset = 0xE10)]
        public uint LDemodHbf2NumData; // Number of the 2nd filter of demodulator  (0'b - 1st filter is used)
        public uint Hole32; //offset = 0x04
        [DspRegister(Offset = 0xE18)]
        public uint LDemodResetData;
        public uint Hole33; //offset = 0x04
        [DspRegister(Offset = 0xE20)]
        public uint LTpStepRespData;

    };
}
