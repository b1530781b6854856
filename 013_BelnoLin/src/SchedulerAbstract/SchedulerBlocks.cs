using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelnoLin.SchedulerDataTypes;
using static BelnoLin.BitFieldConstructor.BitFieldThatSucks_old;
using ByteRegister = BelnoLin.BitFieldConstructor.Register;

namespace BelnoLin.SchedulerAbstract
{
    /// <summary>
    /// Scheduler service blocks: the AXI DMA descriptors of the analog (L1) side, the MMTS DMA
    /// descriptors of the digital (L2) side, the event-mask and time-delay waits, the test signal
    /// and the dummy block. One shared instance of each, like the other block sets.
    /// </summary>
    public static class SchedulerBlocks
    {
        /// <summary>
        /// Every block the scheduler packs: destination on the AXI stream switch, payload length
        /// (without the dummy prefix), the frame and a text view for the chain log.
        /// </summary>
        public interface ISchedulerBlock
        {
            byte DEST { get; set; }
            uint length { get; set; }
            byte[] GetBytes();
            void Clear() { }
            string TextView() => AssistantStuff.LogBlock(this) + AssistantStuff.LogConfig(this);
        }

        /// <summary>
        /// Size of the prefix put before each streamed frame (PredictConfigSize and LogBlock count
        /// it as max_DMA_packet_size = 128).
        /// </summary>
        public const int DummyPrefixLength = 128;

        /// <summary>
        /// Puts `packets` dummy packets of 128 bytes (filled with `fill`) before the frame, so each
        /// frame starts on the stream's packet boundary.
        /// </summary>
        public static void InsertDummyPrefix(ref byte[] data, int packets = 1, byte fill = 0)
        {
            var result = new byte[DummyPrefixLength * packets + data.Length];
            Array.Fill(result, fill, 0, DummyPrefixLength * packets);
            Buffer.BlockCopy(data, 0, result, DummyPrefixLength * packets, data.Length);
            data = result;
        }

        /// <summary>
        /// A register value as its low n bytes, most significant byte first.
        /// </summary>
        static byte[] BigEndian(ulong value, int n)
        {
            var bytes = BitConverter.GetBytes(value).Take(n).ToArray();
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }

        public static AXI_DMA _AXI_DMA = new AXI_DMA();
        public static AXI_MMTS_DMA _AXI_MMTS_DMA = new AXI_MMTS_DMA();
        public static EventMaskWaitingAXIS _EventMaskWaitingAXIS = new EventMaskWaitingAXIS();
        public static TimeDelayAXIS _TimeDelayAXIS = new TimeDelayAXIS();
        public static TST_SIG _TST_SIG = new TST_SIG();
        public static DUMMY _DUMMY = new DUMMY();

        /// <summary>
        /// AXI DMA scatter-gather descriptor (64 bytes, little-endian): next descriptor address,
        /// buffer address, buffer length, TDEST, repetition count. The buffer lies in the analog
        /// point region; data longer than max_data_length takes several descriptors, and more
        /// than max_desc_repetition repetitions take several descriptors too.
        /// </summary>
        public class AXI_DMA
        {
            public uint length = 64;
            public uint max_data_length = 4096;
            public ulong max_desc_repetition = 0xFFFF;

            /// <param name="address">Byte offset of the data in the analog point region.</param>
            public void AXI_DMA_Desc(ulong address, ulong dataLength, uint dest, ChainLogger logger, ulong repetitions)
            {
                for (ulong rep = repetitions; rep > 0; rep -= Math.Min(rep, max_desc_repetition))
                    for (ulong done = 0; done < dataLength; done += max_data_length)
                        Add(address + done, Math.Min(max_data_length, dataLength - done), dest, Math.Min(rep, max_desc_repetition), logger);
            }

            void Add(ulong address, ulong dataLength, uint dest, ulong repetitions, ChainLogger logger)
            {
                var descriptors = DDR_Emulator._AXI_DMA_Descriptors;
                ulong self = DDR_Emulator.FirstD + (ulong)descriptors.Count;
                ulong buffer = DDR_Emulator.BASE_ADDRESS + DDR_Emulator.Analog_Point_Config_shift + address;
                var desc = new byte[length];
                BitConverter.GetBytes(self + length).CopyTo(desc, 0);
                BitConverter.GetBytes(buffer).CopyTo(desc, 8);
                BitConverter.GetBytes((uint)dataLength).CopyTo(desc, 16);
                BitConverter.GetBytes(dest).CopyTo(desc, 20);
                BitConverter.GetBytes(repetitions).CopyTo(desc, 24);
                descriptors.Add(desc);
                logger?.Log(string.Format("AXI DMA: 0x{0:x8} -> 0x{1:x8}, {2} байт, DEST = {3}, повторов {4}", self, buffer, dataLength, dest, repetitions) + Environment.NewLine);
            }
        }

        /// <summary>
        /// MMTS DMA descriptor of an L2 block: address and length of its frame in the digital
        /// point region and its TDEST (16 bytes, most significant byte first). It is streamed from
        /// the analog point region like an L1 block, with the dummy prefix.
        /// </summary>
        [BitfieldName("AXI MMTS DMA")]
        public class AXI_MMTS_DMA : ISchedulerBlock
        {
            public byte DEST { get; set; } = 9;
            public uint length { get; set; } = 16;
            byte[] last = new byte[16];

            public void AXI_MMTS_DMA_Desc(byte dest, uint dataLength, ulong address)
            {
                ulong buffer = DDR_Emulator.BASE_ADDRESS + DDR_Emulator.Digital_Point_Config_shift + address;
                last = BigEndian(buffer, 8).Concat(BigEndian(dataLength, 4)).Concat(new byte[] { dest, 0, 0, 0 }).ToArray();
                DDR_Emulator._Analog_Point_Data.Add(GetBytes());
                CommonMethods.Logger.Log(string.Format("MMTS DMA: 0x{0:x8}, {1} байт, DEST = {2}", buffer, dataLength, dest) + Environment.NewLine);
            }

            public byte[] GetBytes()
            {
                var bytes = (byte[])last.Clone();
                InsertDummyPrefix(ref bytes);
                return bytes;
            }
        }

        /// <summary>
        /// Event mask the scheduler waits on: a block's bit is 1 (not awaited) until the block is
        /// configured and clears it. Which bit stands for which block comes from the block-mapping
        /// JSON (SetBlockBit); an unmapped block's bit is kept aside and never sent.
        /// </summary>
        [BitfieldName("Event Mask Waiting AXIS")]
        public class EventMaskWaitingAXIS : ISchedulerBlock
        {
            public enum MaskBlocks
            {
                None, INPUT_SWITCH, FILT_CORR, NCO_HB_ANALOG, NCO_HB_DIGITAL, INVERSE, WIN, FFT, TIMEPATH, ABS,
                GAIN_HOST, VBW, FFTCut, SEGM, ATT_Config, HostEvent, DC_Remove, FrequencyCounter,
                PIX_DET, FM_DEMOD, DEMOD_SWITCH, HB2
            }

            public byte DEST { get; set; } = 10;
            public uint length { get; set; } = 4;
            public FRAME axis_data_frame = new FRAME();

            public class FRAME : MaskFrame<MaskBlocks>
            {
                public FRAME() : base(4) { }
            public OneField ATConf_bit => this[MaskBlocks.ATT_Config];
            public OneField NCO_Analog_bit => this[MaskBlocks.NCO_HB_ANALOG];
            public OneField Corrector_bit => this[MaskBlocks.FILT_CORR];
            public OneField Inv_bit => this[MaskBlocks.INVERSE];
            public OneField Gain_bit => this[MaskBlocks.GAIN_HOST];
            public OneField Host_bit => this[MaskBlocks.HostEvent];
            public OneField DCCorr_bit => this[MaskBlocks.DC_Remove];
            public OneField FMDemod_bit => this[MaskBlocks.FM_DEMOD];
            public OneField DemodSwitch_bit => this[MaskBlocks.DEMOD_SWITCH];
            public OneField HB2_bit => this[MaskBlocks.HB2];
            public OneField NCO_Digital_bit => this[MaskBlocks.NCO_HB_DIGITAL];
            public OneField WIN_bit => this[MaskBlocks.WIN];
            public OneField FFT_bit => this[MaskBlocks.FFT];
            public OneField ABS_bit => this[MaskBlocks.ABS];
            public OneField VBW_bit => this[MaskBlocks.VBW];
            public OneField FFTCut_bit => this[MaskBlocks.FFTCut];
            public OneField Segm_bit => this[MaskBlocks.SEGM];
            public OneField PixDet_bit => this[MaskBlocks.PIX_DET];
            public OneField TP_bit => this[MaskBlocks.TIMEPATH];
            }

            public void SetBlockBit(int bit, MaskBlocks block) => axis_data_frame.Place(block, (uint)bit);
            public void ClearMask() => axis_data_frame.SetAll(1);
            public byte[] GetBytes()
            {
                var bytes = BigEndian(axis_data_frame.GetValue(), (int)length);
                InsertDummyPrefix(ref bytes);
                return bytes;
            }
        }

        /// <summary>
        /// Register whose one-bit fields are placed at the bits the block mapping names; until then
        /// a field lives in a spare register that is never sent.
        /// </summary>
        public class MaskFrame<T> : Register where T : Enum
        {
            readonly Dictionary<T, OneField> bits = new();
            readonly Register spare = new Register { length = 8 };
            public MaskFrame(uint bytes) { length = bytes; }

            public OneField this[T block] => bits.TryGetValue(block, out var f) ? f : bits[block] = new OneField(spare, Convert.ToUInt32(block), 1) { value = 1 };
            public void Place(T block, uint bit) => bits[block] = new OneField(this, bit, 1) { value = this[block].value };
            public void SetAll(ulong value) { foreach (var f in bits.Values) f.value = value; }

        }

        /// <summary>
        /// Waits `counter` clocks, then for the blocks whose bit is 0 (VBW, FFT cut, pixel
        /// detector). The counter is the high 32 bits; the wait bits are placed in the low 32 by
        /// the block mapping.
        /// </summary>
        [BitfieldName("Time Delay AXIS")]
        public class TimeDelayAXIS : ISchedulerBlock
        {
            public enum MaskBlocks { None, VBW_TIME_DELAY, FFTCut_TIME_DELAY, PIXDET_TIME_DELAY }

            public byte DEST { get; set; } = 11;
            public uint length { get; set; } = 8;
            public FRAME axis_data_frame = new FRAME();

            public class FRAME : MaskFrame<MaskBlocks>
            {
                public OneField counter;
                public FRAME() : base(8) { counter = new OneField(this, 32, 32); }
                public OneField vbw_bit => this[MaskBlocks.VBW_TIME_DELAY];
                public OneField fftcut_bit => this[MaskBlocks.FFTCut_TIME_DELAY];
                public OneField pixdet_bit => this[MaskBlocks.PIXDET_TIME_DELAY];
            }

            public void SetBlockBit(int bit, MaskBlocks block) => axis_data_frame.Place(block, (uint)bit);
            public byte[] GetBytes()
            {
                var bytes = BigEndian(axis_data_frame.GetValue(), (int)length);
                InsertDummyPrefix(ref bytes);
                return bytes;
            }
        }

        /// <summary>
        /// Test signal generator: phase increment pinc (64 bits), divider m and n (16 bits each),
        /// signal select (4 bits); 13 bytes, most significant byte first.
        /// </summary>
        [BitfieldName("TST SIG")]
        public class TST_SIG : ISchedulerBlock
        {
            public byte DEST { get; set; } = 8;
            public uint length { get; set; } = 13;
            public FRAME axi_data_frame = new FRAME();

            public class FRAME : ByteRegister
            {
                public OneField pinc, m, n, select_data;
                public FRAME()
                {
                    length = 13;
                    pinc = new OneField(this, 0, 64);
                    m = new OneField(this, 64, 16);
                    n = new OneField(this, 80, 16);
                    select_data = new OneField(this, 96, 4);
                }
            }

            public byte[] GetBytes()
            {
                var bytes = axi_data_frame.GetValue().Reverse().ToArray();
                InsertDummyPrefix(ref bytes);
                return bytes;
            }
            public void Clear() => axi_data_frame = new FRAME();
        }

        /// <summary>
        /// One empty byte sent to close a point's chain.
        /// </summary>
        [BitfieldName("DUMMY")]
        public class DUMMY : ISchedulerBlock
        {
            public byte DEST { get; set; } = 12;
            public uint length { get; set; } = 1;
            public byte[] GetBytes()
            {
                var bytes = new byte[length];
                InsertDummyPrefix(ref bytes);
                return bytes;
            }
        }
    }
}
