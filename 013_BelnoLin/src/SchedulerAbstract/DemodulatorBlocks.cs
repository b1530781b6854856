/*
 * Describes three demodulator-chain blocks as scheduler blocks, each kept as one shared static
 * instance. Every block holds a START control register plus a second register, either a selector
 * or a coefficient. It serializes them to bytes for the scheduler and renders their fields as log
 * text. GetBytes gives the full configuration and GetConfByte only the control byte; both pass
 * their result through SchedulerBlocks.InsertDummyPrefix. Clear swaps in fresh registers, and
 * TextView ends with DDR_Emulator.LastData, so its last part shows whatever block was added to an
 * emulated buffer most recently.
 */
using static BelnoLin.BitFieldConstructor.BitFieldThatSucks_old;
using BelnoLin.SchedulerDataTypes;
using System;
using System.Text;


namespace BelnoLin.SchedulerAbstract
{
    public static class DemodulatorBlocks
    {
        public static DEMOD_SWITCH _DEMOD_SWITCH = new DEMOD_SWITCH();
        public static FM_DEMOD _FM_DEMOD = new FM_DEMOD();
        public static HB2 _HB2 = new HB2();



        /// <summary>
        /// Block with destination 0x02 whose second register holds demod_sel.
        /// </summary>
        public class DEMOD_SWITCH : SchedulerBlocks.ISchedulerBlock
        {
            public byte DEST { get; set; }
            public uint length { get; set; }

            public START start_frame = new START();
            public POSITION position_frame = new POSITION();
            public DEMOD_SWITCH()
            {
                DEST = 0x02;
                length = 0x02;
            }

            /// <summary>
            /// Byte 0 is the control register and byte 1 the selector register, each value cast to
            /// a byte.
            /// </summary>
            public byte[] GetBytes()
            {
                var result = new byte[2];
                result[0] = (byte)start_frame.GetValue();
                result[1] = (byte)position_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            /// <summary>
            /// Carries only the control register byte, with the same prefix step as GetBytes.
            /// </summary>
            public byte[] GetConfByte()
            {
                var result = new byte[0x1] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            /// <summary>
            /// New register instances hold new field objects, so references kept to the old fields
            /// no longer affect the output.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                position_frame = new POSITION();
            }
            /// <summary>
            /// Logs the block, the four control flags and the selector, then the bytes of
            /// DDR_Emulator.LastData.
            /// </summary>
            public string TextView()
            {
                var result = new StringBuilder();
                result.Append(AssistantStuff.LogBlock(this));

                result.Append(AssistantStuff.LogField(() => start_frame.start, false));
                result.Append(AssistantStuff.LogField(() => start_frame.stop, false));
                result.Append(AssistantStuff.LogField(() => start_frame.reset, false));
                result.Append(AssistantStuff.LogField(() => start_frame.bypass, false));

                result.Append(AssistantStuff.LogField(() => position_frame.demod_sel, false));

                result.Append(AssistantStuff.LogConfig(DDR_Emulator.LastData));
                return result.ToString();
            }

            /// <summary>
            /// One-byte control register: single-width fields at 7 (start), 6 (bypass), 5 (stop)
            /// and 4 (reset), plus a reserved field at 0 spanning 4, together covering all eight
            /// bits.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                OneField reserved;
                public START() : base()
                {
                    this.length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// One-byte register with one field spanning 2 from position 0.
            /// </summary>
            public class POSITION : Register
            {
                public OneField demod_sel;
                public POSITION() : base()
                {
                    this.length = 1;
                    demod_sel = new OneField(this, 0, 2);
                }
            }
        }


        /// <summary>
        /// Block with destination 0x03 carrying a 16-bit coefficient after the control byte.
        /// </summary>
        public class FM_DEMOD : SchedulerBlocks.ISchedulerBlock
        {
            public byte DEST { get; set; }
            public uint length { get; set; }

            public START start_frame = new START();
            public Coeff coeff_frame = new Coeff();
            public FM_DEMOD()
            {
                DEST = 0x03;
                length = 0x02;
            }

            public byte[] GetBytes()
            {
                // Three bytes: the control byte, then the coefficient with its high byte first.
                var result = new byte[3];
                result[0] = (byte)start_frame.GetValue();
                var tmp = BitConverter.GetBytes(coeff_frame.GetValue());
                var tmpresult = new byte[2];
                // On a little-endian host the first two bytes from BitConverter are the low 16
                // bits, low byte first. Reversing them gives big-endian order, so 0x1234 is
                // written as 12 34 at result[1] and result[2].
                Buffer.BlockCopy(tmp, 0, tmpresult, 0, 2);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(tmpresult);
                Buffer.BlockCopy(tmpresult, 0, result, 1, 2);
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            public byte[] GetConfByte()
            {
                var result = new byte[0x1] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            public void Clear()
            {
                start_frame = new START();
                coeff_frame = new Coeff();
            }
            public string TextView()
            {
                var result = new StringBuilder();
                result.Append(AssistantStuff.LogBlock(this));

                result.Append(AssistantStuff.LogField(() => start_frame.start, false));
                result.Append(AssistantStuff.LogField(() => start_frame.stop, false));
                result.Append(AssistantStuff.LogField(() => start_frame.reset, false));
                result.Append(AssistantStuff.LogField(() => start_frame.bypass, false));

                result.Append(AssistantStuff.LogField(() => coeff_frame.normalized_coeff, false));

                result.Append(AssistantStuff.LogConfig(DDR_Emulator.LastData));
                return result.ToString();
            }

            /// <summary>
            /// Same control layout as DEMOD_SWITCH.START.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                OneField reserved;
                public START() : base()
                {
                    this.length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// Two-byte register whose single field covers 16 from position 0.
            /// </summary>
            public class Coeff : Register
            {
                public OneField normalized_coeff;
                public Coeff() : base()
                {
                    this.length = 2;
                    normalized_coeff = new OneField(this, 0, 16);
                }
            }
        }


        /// <summary>
        /// Block with destination 0x01 carrying an 8-bit coefficient after the control byte.
        /// </summary>
        public class HB2 : SchedulerBlocks.ISchedulerBlock
        {
            public byte DEST { get; set; }
            public uint length { get; set; }

            public START start_frame = new START();
            public Coeff coeff_frame = new Coeff();
            public HB2()
            {
                DEST = 0x01;
                length = 0x02;
            }

            public byte[] GetBytes()
            {
                var result = new byte[2];
                result[0] = (byte)start_frame.GetValue();
                var tmp = BitConverter.GetBytes(coeff_frame.GetValue());
                // Only the first byte of the coefficient value is kept. Reversing a one-byte array
                // changes nothing, so on a little-endian host result[1] holds the low eight bits,
                // e.g. 0x05 for a value of 5.
                var tmpresult = new byte[1];
                Buffer.BlockCopy(tmp, 0, tmpresult, 0, 1);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(tmpresult);
                Buffer.BlockCopy(tmpresult, 0, result, 1, 1);
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            public byte[] GetConfByte()
            {
                var result = new byte[0x1] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref result, 1, 0);
                return result;
            }
            public void Clear()
            {
                start_frame = new START();
                coeff_frame = new Coeff();
            }
            /// <summary>
            /// Same layout as the other TextView methods, with hbf_num in place of the second
            /// register.
            /// </summary>
            public string TextView()
            {
                var result = new StringBuilder();
                result.Append(AssistantStuff.LogBlock(this));

                result.Append(AssistantStuff.LogField(() => start_frame.start, false));
                result.Append(AssistantStuff.LogField(() => start_frame.stop, false));
                result.Append(AssistantStuff.LogField(() => start_frame.reset, false));
                result.Append(AssistantStuff.LogField(() => start_frame.bypass, false));

                result.Append(AssistantStuff.LogField(() => coeff_frame.hbf_num, false));

                result.Append(AssistantStuff.LogConfig(DDR_Emulator.LastData));
                return result.ToString();
            }

            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                OneField reserved;
                public START() : base()
                {
                    this.length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// One-byte register whose single field spans 8 from position 0.
            /// </summary>
            public class Coeff : Register
            {
                public OneField hbf_num;
                public Coeff() : base()
                {
                    this.length = 1;
                    hbf_num = new OneField(this, 0, 8);
                }
            }
        }
    }
}
