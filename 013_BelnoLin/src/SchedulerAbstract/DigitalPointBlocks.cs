/*
 * Defines nine configuration blocks of a digital processing chain. Each block holds its register
 * images as bit-field objects and packs them into the byte frame that GetBytes returns for its
 * DEST address. DigitalPointBlocks keeps one shared static instance of each block. Callers set
 * OneField values on an instance's registers, then call GetBytes for the full frame, GetConfByte
 * for the START control byte alone, or TextView for a readable dump. On a little-endian host,
 * multi-byte registers are mostly written most significant byte first. Every frame then passes
 * through SchedulerBlocks.InsertDummyPrefix before it is returned.
 */
using System;
using System.Text;
using System.Linq;
using System.Linq.Expressions;
using BelnoLin.SchedulerAbstract;

using static BelnoLin.BitFieldConstructor.BitFieldThatSucks_old;
using static BelnoLin.SchedulerDataTypes.AssistantStuff;

namespace BelnoLin.SchedulerAbstract
{
    /// <summary>
    /// Holds the shared block instances. Every caller reading these fields sees the same objects,
    /// so register values set through one caller are visible to all until Init or a block's Clear
    /// replaces them.
    /// </summary>
    public static class DigitalPointBlocks
    {

        /// <summary>
        /// Replaces all nine shared instances with newly constructed ones, so every register
        /// returns to its constructor defaults, such as the start_en bit preset to 1 in FFTCut,
        /// PIX_DET and VBW. A reference a caller took to an old instance still points at the old
        /// object, which is no longer the one held here.
        /// </summary>
        public static void Init()
        {
            _NCO_HB_DIGITAL = new NCO_HB_DIGITAL();
            _WIN = new WIN();
            _FFT = new FFT();
            _ABS = new ABS();
            _FFTCut = new FFTCut();
            _SEGM = new SEGM();
            _PIX_DET = new PIX_DET();
            _TimePath = new TimePath();
            _VBW = new VBW();
        }

        /// <summary>
        /// The static initialisers build the first set of instances when the class is first used,
        /// so these fields are usable even if Init is never called.
        /// </summary>
        public static NCO_HB_DIGITAL _NCO_HB_DIGITAL = new NCO_HB_DIGITAL();
        public static WIN _WIN = new WIN();
        public static FFT _FFT = new FFT();
        public static ABS _ABS = new ABS();
        public static FFTCut _FFTCut = new FFTCut();
        public static SEGM _SEGM = new SEGM();
        public static PIX_DET _PIX_DET = new PIX_DET();
        public static TimePath _TimePath = new TimePath();
        public static VBW _VBW = new VBW();

        /// <summary>
        /// Block for DEST 1 with a fixed 20-byte frame. Its START, TP_SWITCH, STEP, START_DP and
        /// PINC_DP registers are laid back to back, 1 + 1 + 4 + 6 + 8 bytes.
        /// </summary>
        [BitfieldName("NCOHB Digital")]
        public class NCO_HB_DIGITAL : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// One-byte control register; the START registers of the other blocks use the same
            /// layout. Going by the (register, low bit, width) arguments given to OneField, start
            /// sits in bit 7, bypass in bit 6, stop in bit 5 and reset in bit 4, with bits 0–3
            /// reserved. Setting start and reset, for example, gives 0x80 | 0x10 = 0x90.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                /// <summary>
                /// Private, so callers cannot set it, yet it is still created over the low four
                /// bits of the register.
                /// </summary>
                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }

            }

            /// <summary>
            /// One-byte register whose only field is the single bit pos in bit 0.
            /// </summary>
            public class TP_SWITCH : Register
            {
                public OneField pos;

                public TP_SWITCH()
                {
                    length = 1;
                    pos = new OneField(this, 0, 1);
                }
            }

            /// <summary>
            /// Four-byte register whose one field covers all 32 bits.
            /// </summary>
            public class STEP : Register
            {
                public OneField step;

                public STEP()
                {
                    length = 4;
                    step = new OneField(this, 0, 32);
                }
            }

            /// <summary>
            /// Six-byte register whose 48-bit field fills it. GetBytes writes only these six
            /// low-order bytes.
            /// </summary>
            public class START_DP : Register
            {
                public OneField start_DP;

                public START_DP()
                {
                    length = 6;
                    start_DP = new OneField(this, 0, 48);
                }
            }

            /// <summary>
            /// Eight-byte register with one 64-bit field, the widest register in this block.
            /// </summary>
            public class PINC_DP : Register
            {
                public OneField pinc_dp;

                public PINC_DP()
                {
                    length = 8;
                    pinc_dp = new OneField(this, 0, 64);
                }
            }

            /// <summary>
            /// Destination address of the block. The constructor sets it to 1, and each block below
            /// sets its own value: 2, 3, 4, 6, 7, 8, 9 and 10.
            /// </summary>
            public byte DEST
            {
                get; set;
            }
            /// <summary>
            /// Byte count of the frame before InsertDummyPrefix runs. GetBytes sizes its buffer
            /// from this, so the fixed offsets below only fit while it stays 20.
            /// </summary>
            public uint length
            {
                get; set;
            }

            /// <summary>
            /// The register objects are created here and replaced, not reset, by Clear. Code that
            /// kept a reference to one of them keeps the old object.
            /// </summary>
            public START start_frame = new START();
            public TP_SWITCH tp_switch = new TP_SWITCH();
            public STEP step = new STEP();
            public START_DP start_dp = new START_DP();
            public PINC_DP pinc_dp = new PINC_DP();


            public NCO_HB_DIGITAL()
            {
                DEST = 1;
                length = 20;
            }


            /// <summary>
            /// Builds the frame by taking each register's low-order bytes from BitConverter and, on
            /// a little-endian host, reversing them so the most significant byte comes first.
            /// Offsets are running sums of the register lengths: start_frame at 0, tp_switch at 1,
            /// step at 2–5, start_dp at 6–11 and pinc_dp at 12–19. For example, step = 0x01020304
            /// lands as 01 02 03 04 in bytes 2–5.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[length];
                byte[] source;
                byte[] sourcechar;


                // The reversal here runs only on a big-endian host, so source[0] is the least
                // significant byte on either kind of host. That byte holds the whole one-byte
                // START image.
                source = (BitConverter.GetBytes(start_frame.GetValue()));
                if (!BitConverter.IsLittleEndian) { Array.Reverse(source); }
                answer[0] = source[0];

                // One-byte register. Only its low byte is kept, and it lands at offset 1, right
                // after START.
                source = (BitConverter.GetBytes(tp_switch.GetValue()));
                sourcechar = new byte[1];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 1);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, (int)start_frame.length, (int)tp_switch.length);

                // Only the first four bytes from BitConverter are kept. On a little-endian host
                // these are the low 32 bits, reversed into big-endian order before they are copied
                // to offset 2.
                source = (BitConverter.GetBytes(step.GetValue()));
                sourcechar = new byte[4];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 4);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, (int)(start_frame.length + tp_switch.length), (int)step.length);

                // Six low-order bytes carry the 48-bit start_DP value. Any higher bytes of the
                // GetValue result are dropped.
                source = (BitConverter.GetBytes(start_dp.GetValue()));
                sourcechar = new byte[6];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 6);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, (int)(start_frame.length + tp_switch.length + step.length), (int)start_dp.length);

                // All eight bytes go to offset 1 + 1 + 4 + 6 = 12 and end at index 19, the last
                // index of the 20-byte buffer.
                source = (BitConverter.GetBytes(pinc_dp.GetValue()));
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, (int)(start_frame.length + tp_switch.length + step.length + start_dp.length), (int)pinc_dp.length);


                // answer is passed by ref, so the caller receives whatever array InsertDummyPrefix
                // leaves in it, not necessarily the buffer built above.
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Returns only the START byte, letting a caller send the control bits without
            /// rebuilding the whole frame. The cast to byte keeps the low eight bits of the
            /// register value.
            /// </summary>
            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Replaces START, START_DP and PINC_DP with fresh registers. tp_switch and step keep
            /// their current values.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                start_dp = new START_DP();
                pinc_dp = new PINC_DP();
            }

            /// <summary>
            /// Builds a readable dump. It starts with a header from LogBlock, adds one LogField
            /// entry for each listed field (passed as a lambda), and ends with LogConfig applied to
            /// DDR_Emulator.LastData. The reserved bits are not listed.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => tp_switch.pos));
                text.Append(LogField(() => step.step));
                text.Append(LogField(() => start_dp.start_DP));
                text.Append(LogField(() => pinc_dp.pinc_dp));
                text.Append(LogConfig(DDR_Emulator.LastData));



                return text.ToString();
            }


        }

        /// <summary>
        /// Window block for DEST 2. Its frame is a 4-byte header (START plus three NFFT bytes)
        /// followed by every byte in coefficients. Here length is the header size only, not the
        /// size of the frame.
        /// </summary>
        [BitfieldName("WIN")]
        public class WIN : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// Same START layout as in NCO_HB_DIGITAL: bits 7 to 4 are start, bypass, stop and
            /// reset, and bits 0–3 are reserved.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// Three-byte register with nfft in bits 0–4 and nframes in bits 8–17; bits 5–7 and
            /// 18–23 carry no field. For example, nfft = 10 and nframes = 2 give 0x00020A.
            /// </summary>
            public class NFFT : Register
            {
                public OneField nfft;
                public OneField nframes;

                public NFFT()
                {
                    length = 3;
                    nframes = new OneField(this, 8, 10);
                    nfft = new OneField(this, 0, 5);
                }
            }

            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }
            /// <summary>
            /// Used only as text in TextView. GetBytes does not encode it.
            /// </summary>
            public BelnoLin.SchedulerDataTypes.WIN_Type WIN_Type;

            public START start_frame = new START();
            public NFFT nfft_frame = new NFFT();
            /// <summary>
            /// Raw coefficient bytes, appended after the header in list order. TextView counts four
            /// bytes per coefficient.
            /// </summary>
            public System.Collections.Generic.List<byte> coefficients = new System.Collections.Generic.List<byte>();

            public WIN()
            {
                DEST = 2;
                length = 4;
            }

            /// <summary>
            /// With 4096 coefficient bytes the buffer is 4096 + 4 = 4100 bytes. Byte 0 is START,
            /// bytes 1–3 hold NFFT (most significant first on a little-endian host), and the
            /// coefficients start at byte 4. An empty list gives just the four header bytes.
            /// </summary>
            public byte[] GetBytes()
            {
                var window = coefficients.ToArray();
                byte[] answer = new byte[window.Length + length];
                byte[] source;
                byte[] sourcechar;

                // The coefficients are copied first, into the area after the header. The header
                // bytes are filled afterwards and do not overlap them.
                Buffer.BlockCopy(window, 0, answer, (int)length, window.Length);

                nfft_frame.GetValue();
                // The low three bytes, reversed, put NFFT big-endian at offsets 1–3. The example
                // 0x00020A becomes 00 02 0A.
                source = (BitConverter.GetBytes(nfft_frame.GetValue()));
                sourcechar = new byte[nfft_frame.length];
                Buffer.BlockCopy(source, 0, sourcechar, 0, (int)nfft_frame.length);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, 1, (int)nfft_frame.length);

                // The cast keeps the low eight bits, which hold the whole START image.
                answer[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// One-byte START frame, built the same way as in every other block here.
            /// </summary>
            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Resets both registers and empties the coefficient list. WIN_Type keeps its value.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                nfft_frame = new NFFT();
                coefficients = new System.Collections.Generic.List<byte>();
            }

            /// <summary>
            /// Dump in the same pattern as the other blocks, plus the window type and a coefficient
            /// count. nframes is not listed.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));
                text.Append(LogField(() => nfft_frame.nfft));
                text.Append(LogText(WIN_Type.ToString()));
                // Integer division by four. 4096 bytes shows as 1024, and a trailing 1–3 bytes are
                // not counted.
                text.Append(LogText($"Количество коэффициентов - {coefficients.Count / 4}"));
                text.Append(LogConfig(DDR_Emulator.LastData));
                return text.ToString();
            }


        }

        /// <summary>
        /// FFT block for DEST 3 with a two-byte frame: START, then the NFFT byte.
        /// </summary>
        [BitfieldName("FFT")]
        public class FFT : SchedulerBlocks.ISchedulerBlock
        {

            /// <summary>
            /// Same START layout as the other blocks: start, bypass, stop and reset in bits 7 to 4.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// One-byte register with a five-bit nfft field in bits 0–4, so values 0–31 fit.
            /// </summary>
            public class NFFT : Register
            {
                public OneField nfft;

                public NFFT()
                {
                    length = 1;
                    nfft = new OneField(this, 0, 5);
                }
            }

            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public NFFT nfft_frame = new NFFT();


            public FFT()
            {
                DEST = 3;
                length = 2;
            }

            /// <summary>
            /// On a little-endian host, byte 0 is START and byte 1 is NFFT, each cut to its low
            /// eight bits by the cast.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[2];
                answer[0] = (byte)start_frame.GetValue();
                answer[1] = (byte)nfft_frame.GetValue();
                if (!BitConverter.IsLittleEndian) { Array.Reverse(answer); }
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Replaces both registers, clearing every field to its default.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                nfft_frame = new NFFT();
            }

            /// <summary>
            /// Dumps the four START control bits and nfft, then the last DDR_Emulator data.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));
                text.Append(LogField(() => nfft_frame.nfft));
                text.Append(LogConfig(DDR_Emulator.LastData));
                return text.ToString();
            }

        }

        /// <summary>
        /// Block for DEST 4 with an 18-byte frame: START, CFG1, then the 8-byte CFG2 and CFG3
        /// registers.
        /// </summary>
        [BitfieldName("ABS")]
        public class ABS : SchedulerBlocks.ISchedulerBlock
        {

            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// One-byte register with abypass in bit 0, aready in bit 1 and a six-bit reserve field
            /// in bits 2–7. Unlike the reserved fields elsewhere, reserve is public.
            /// </summary>
            public class CFG1 : Register
            {
                public OneField reserve;
                public OneField aready;
                public OneField abypass;

                public CFG1()
                {
                    length = 1;
                    abypass = new OneField(this, 0, 1);
                    aready = new OneField(this, 1, 1);
                    reserve = new OneField(this, 2, 6);
                }
            }

            /// <summary>
            /// aresq occupies the low 32 bits and aress the high 32, so GetBytes writes aress
            /// first.
            /// </summary>
            public class CFG2 : Register
            {
                public OneField aress;
                public OneField aresq;

                public CFG2()
                {
                    length = 8;
                    aresq = new OneField(this, 0, 32);
                    aress = new OneField(this, 32, 32);
                }
            }

            /// <summary>
            /// ashift sits in the low 32 bits and aresi in the high 32, so aresi is written first.
            /// </summary>
            public class CFG3 : Register
            {
                public OneField ashift;
                public OneField aresi;

                public CFG3()
                {
                    length = 8;
                    ashift = new OneField(this, 0, 32);
                    aresi = new OneField(this, 32, 32);
                }
            }

            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public CFG1 cfg1 = new CFG1();
            public CFG2 cfg2 = new CFG2();
            public CFG3 cfg3 = new CFG3();


            public ABS()
            {
                DEST = 4;
                length = 18;
            }


            /// <summary>
            /// Layout: byte 0 is START, byte 1 is CFG1, bytes 2–9 are CFG2 and bytes 10–17 are
            /// CFG3. On a little-endian host each 8-byte register is written by reading its bytes
            /// from index 7 down to 0, which puts the most significant byte first. For example,
            /// aress = 1 and aresq = 2 give bytes 2–9 as 00 00 00 01 00 00 00 02.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[18];

                answer[0] = (byte)start_frame.GetValue();

                // Only the first byte from BitConverter is used. On a little-endian host it is the
                // low byte, which holds all eight bits of CFG1.
                var source = BitConverter.GetBytes(cfg1.GetValue());
                var sourcechar = new byte[1];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 1);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[1] = sourcechar[0];

                source = BitConverter.GetBytes(cfg2.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                // Reading from index 7 down does the byte reversal by explicit indexes, in place
                // of the Array.Reverse call the other blocks use.
                answer[2] = sourcechar[7];
                answer[3] = sourcechar[6];
                answer[4] = sourcechar[5];
                answer[5] = sourcechar[4];
                answer[6] = sourcechar[3];
                answer[7] = sourcechar[2];
                answer[8] = sourcechar[1];
                answer[9] = sourcechar[0];

                source = BitConverter.GetBytes(cfg3.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                // The same descending copy for CFG3, filling the last eight bytes of the 18-byte
                // buffer.
                answer[10] = sourcechar[7];
                answer[11] = sourcechar[6];
                answer[12] = sourcechar[5];
                answer[13] = sourcechar[4];
                answer[14] = sourcechar[3];
                answer[15] = sourcechar[2];
                answer[16] = sourcechar[1];
                answer[17] = sourcechar[0];

                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Only START is replaced. cfg1, cfg2 and cfg3 keep their values across Clear.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
            }

            /// <summary>
            /// Lists every CFG field except CFG1's reserve, then the last DDR_Emulator data.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => cfg1.abypass));
                text.Append(LogField(() => cfg1.aready));
                text.Append(LogField(() => cfg2.aresq));
                text.Append(LogField(() => cfg2.aress));
                text.Append(LogField(() => cfg3.aresi));
                text.Append(LogField(() => cfg3.ashift));
                text.Append(LogConfig(DDR_Emulator.LastData));

                return text.ToString();

            }


        }

        /// <summary>
        /// Block for DEST 6. Its 26-byte frame is START followed by five 5-byte coefficient
        /// registers.
        /// </summary>
        [BitfieldName("FFTCut")]
        public class FFTCut : SchedulerBlocks.ISchedulerBlock
        {

            /// <summary>
            /// Adds start_en in bit 3, and the reserved field shrinks to bits 0–2. Because start_en
            /// is preset to 1, a fresh register reads 0x08 before any other bit is set.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                public OneField start_en;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    start_en = new OneField(this, 3, 1);
                    reserved = new OneField(this, 0, 3);

                    start_en.value = 1;
                }
            }

            /// <summary>
            /// Five-byte (40-bit) register holding a 36-bit coefficient in bits 0–35, with bits
            /// 36–39 reserved. B_COEFF, FLB_COEFF and K_COEFF use the same layout.
            /// </summary>
            public class A_COEFF : Register
            {
                public OneField a_coeff;

                OneField reserved;

                public A_COEFF()
                {
                    length = 5;
                    a_coeff = new OneField(this, 0, 36);
                    reserved = new OneField(this, 36, 4);
                }

            }

            public class B_COEFF : Register
            {
                public OneField b_coeff;

                OneField reserved;

                public B_COEFF()
                {
                    length = 5;
                    b_coeff = new OneField(this, 0, 36);
                    reserved = new OneField(this, 36, 4);
                }

            }

            public class FLB_COEFF : Register
            {
                public OneField flb_coeff;

                OneField reserved;

                public FLB_COEFF()
                {
                    length = 5;
                    flb_coeff = new OneField(this, 0, 36);
                    reserved = new OneField(this, 36, 4);
                }
            }

            public class FLC_COEFF : Register
            {
                public OneField flc_coeff;

                OneField reserved;

                public FLC_COEFF()
                {
                    length = 5;
                    flc_coeff = new OneField(this, 0, 36);
                    reserved = new OneField(this, 34, 4);
                }

            }

            public class K_COEFF : Register
            {
                public OneField k_coeff;

                OneField reserved;

                public K_COEFF()
                {
                    length = 5;
                    k_coeff = new OneField(this, 0, 36);
                    reserved = new OneField(this, 36, 4);
                }

            }

            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            /// <summary>
            /// The frame order differs from the declaration order here: GetBytes writes flc before
            /// k.
            /// </summary>
            public START start_frame = new START();
            public A_COEFF a_coeff_frame = new A_COEFF();
            public B_COEFF b_coeff_frame = new B_COEFF();
            public FLB_COEFF flb_coeff_frame = new FLB_COEFF();
            public K_COEFF k_coeff_frame = new K_COEFF();
            public FLC_COEFF flc_coeff_frame = new FLC_COEFF();


            public FFTCut()
            {
                DEST = 6;
                length = 26;
            }


            /// <summary>
            /// Each coefficient register contributes its five low-order bytes, read from index 4
            /// down to 0, which on a little-endian host puts the most significant byte first.
            /// Offsets: a at 1–5, b at 6–10, flb at 11–15, flc at 16–20, k at 21–25. For example,
            /// a_coeff = 0x123456789 is written as 01 23 45 67 89.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[26];
                answer[0] = (byte)start_frame.GetValue();

                var source = BitConverter.GetBytes(a_coeff_frame.GetValue());
                var sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[1] = sourcechar[4];
                answer[2] = sourcechar[3];
                answer[3] = sourcechar[2];
                answer[4] = sourcechar[1];
                answer[5] = sourcechar[0];

                source = (BitConverter.GetBytes(b_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[6] = sourcechar[4];
                answer[7] = sourcechar[3];
                answer[8] = sourcechar[2];
                answer[9] = sourcechar[1];
                answer[10] = sourcechar[0];


                source = (BitConverter.GetBytes(flb_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[11] = sourcechar[4];
                answer[12] = sourcechar[3];
                answer[13] = sourcechar[2];
                answer[14] = sourcechar[1];
                answer[15] = sourcechar[0];


                // flc is written to bytes 16–20, ahead of k, even though k_coeff_frame is declared
                // first.
                source = (BitConverter.GetBytes(flc_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[16] = sourcechar[4];
                answer[17] = sourcechar[3];
                answer[18] = sourcechar[2];
                answer[19] = sourcechar[1];
                answer[20] = sourcechar[0];

                // k fills the last five bytes, 21–25, of the 26-byte buffer.
                source = (BitConverter.GetBytes(k_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (!BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[21] = sourcechar[4];
                answer[22] = sourcechar[3];
                answer[23] = sourcechar[2];
                answer[24] = sourcechar[1];
                answer[25] = sourcechar[0];

                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// One-byte START frame. By default it carries start_en = 1.
            /// </summary>
            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Replaces every register, so start_en returns to its preset 1 and all coefficients
            /// return to zero.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                a_coeff_frame = new A_COEFF();
                b_coeff_frame = new B_COEFF();
                flb_coeff_frame = new FLB_COEFF();
                k_coeff_frame = new K_COEFF();
                flc_coeff_frame = new FLC_COEFF();
            }

            /// <summary>
            /// Dumps the START control bits and the five coefficients, then the last DDR_Emulator
            /// data. start_en is not listed.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => a_coeff_frame.a_coeff));
                text.Append(LogField(() => b_coeff_frame.b_coeff));
                text.Append(LogField(() => flb_coeff_frame.flb_coeff));
                text.Append(LogField(() => flc_coeff_frame.flc_coeff));
                text.Append(LogField(() => k_coeff_frame.k_coeff));
                text.Append(LogConfig(DDR_Emulator.LastData));

                return text.ToString();

            }

        }

        /// <summary>
        /// Segmentator block for DEST 7 with a 16-byte frame: START, then the d, q and m
        /// coefficient registers of five bytes each.
        /// </summary>
        [BitfieldName("Segmentator")]
        public class SEGM : SchedulerBlocks.ISchedulerBlock
        {

            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 3);
                }
            }


            /// <summary>
            /// Five-byte register with a 36-bit coefficient in bits 0–35. Q_COEFF and M_COEFF use
            /// the same layout.
            /// </summary>
            public class D_COEFF : Register
            {
                public OneField d_coeff;

                OneField reserved;

                public D_COEFF()
                {
                    length = 5;
                    d_coeff = new OneField(this, 0, 36);
                }

            }

            public class Q_COEFF : Register
            {
                public OneField q_coeff;

                OneField reserved;

                public Q_COEFF()
                {
                    length = 5;
                    q_coeff = new OneField(this, 0, 36);
                }

            }

            public class M_COEFF : Register
            {
                public OneField m_coeff;

                OneField reserved;

                public M_COEFF()
                {
                    length = 5;
                    m_coeff = new OneField(this, 0, 36);
                }

            }

            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public D_COEFF d_coeff_frame = new D_COEFF();
            public Q_COEFF q_coeff_frame = new Q_COEFF();
            public M_COEFF m_coeff_frame = new M_COEFF();


            public SEGM()
            {
                DEST = 7;
                length = 16;
            }


            /// <summary>
            /// Unlike FFTCut, this block reverses the five low-order bytes with Array.Reverse on a
            /// little-endian host and copies them in index order; the result is the same
            /// most-significant-first layout. Offsets: d at 1–5, q at 6–10, m at 11–15. For
            /// example, d_coeff = 0xABCDE gives 00 00 0A BC DE.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[16];
                answer[0] = (byte)start_frame.GetValue();

                var source = (BitConverter.GetBytes(d_coeff_frame.GetValue()));
                var sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[1] = sourcechar[0];
                answer[2] = sourcechar[1];
                answer[3] = sourcechar[2];
                answer[4] = sourcechar[3];
                answer[5] = sourcechar[4];

                source = (BitConverter.GetBytes(q_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[6] = sourcechar[0];
                answer[7] = sourcechar[1];
                answer[8] = sourcechar[2];
                answer[9] = sourcechar[3];
                answer[10] = sourcechar[4];


                // m fills bytes 11–15, the end of the 16-byte buffer.
                source = (BitConverter.GetBytes(m_coeff_frame.GetValue()));
                sourcechar = new byte[5];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 5);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[11] = sourcechar[0];
                answer[12] = sourcechar[1];
                answer[13] = sourcechar[2];
                answer[14] = sourcechar[3];
                answer[15] = sourcechar[4];


                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Replaces START and all three coefficient registers.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                d_coeff_frame = new D_COEFF();
                q_coeff_frame = new Q_COEFF();
                m_coeff_frame = new M_COEFF();
            }

            /// <summary>
            /// Dumps the START control bits and the d, q and m coefficients, then the last
            /// DDR_Emulator data.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => d_coeff_frame.d_coeff));
                text.Append(LogField(() => q_coeff_frame.q_coeff));
                text.Append(LogField(() => m_coeff_frame.m_coeff));
                text.Append(LogConfig(DDR_Emulator.LastData));

                return text.ToString();

            }
        }

        /// <summary>
        /// Pixel detector block for DEST 8. Its frame is START, a 10-byte config vector and a
        /// 16384-byte LUT.
        /// </summary>
        [BitfieldName("PixDet")]
        public class PIX_DET : SchedulerBlocks.ISchedulerBlock
        {

            /// <summary>
            /// START with start_en in bit 3, preset to 1, and the reserved field in bits 0–2.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                public OneField start_en;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    start_en = new OneField(this, 3, 1);
                    reserved = new OneField(this, 0, 3);

                    start_en.value = 1;
                }
            }


            /// <summary>
            /// Built on BitFieldConstructor.Register, not on the Register the other blocks here
            /// use, and GetBytes treats its GetValue result as a byte sequence. Its 80 bits hold
            /// limit in bits 0–35, usehalf in bit 36, shift in bits 37–43 (seven bits, 0–127) and
            /// seglength in bits 44–79.
            /// </summary>
            public class PIXDET_CONFIG_VECTOR : BelnoLin.BitFieldConstructor.Register
            {
                public BelnoLin.BitFieldConstructor.Register.OneField seglength;
                public BelnoLin.BitFieldConstructor.Register.OneField shift;
                public BelnoLin.BitFieldConstructor.Register.OneField usehalf;
                public BelnoLin.BitFieldConstructor.Register.OneField limit;

                public PIXDET_CONFIG_VECTOR()
                {
                    length = 10;

                    seglength = new BelnoLin.BitFieldConstructor.Register.OneField(this, 44, 36);
                    shift = new BelnoLin.BitFieldConstructor.Register.OneField(this, 37, 7);
                    usehalf = new BelnoLin.BitFieldConstructor.Register.OneField(this, 36, 1);
                    limit = new BelnoLin.BitFieldConstructor.Register.OneField(this, 0, 36);

                }

            }


            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public PIXDET_CONFIG_VECTOR config_frame = new PIXDET_CONFIG_VECTOR();

            /// <summary>
            /// Raw lookup table, copied byte for byte after the config vector. The constructor
            /// computes length from its size once.
            /// </summary>
            public byte[] LUT_Coefficients;

            public PIX_DET()
            {
                DEST = 8;
                // 1 << 14 = 16384 bytes. With 1 START byte and 10 config bytes, length comes to 11
                // + 16384 = 16395.
                LUT_Coefficients = new byte[1 << 14];
                length = (uint)(11 + LUT_Coefficients.Length);
            }


            /// <summary>
            /// The buffer is sized from length, while the loop runs over the current
            /// LUT_Coefficients. A replacement table therefore must be no longer than length − 11,
            /// or the loop indexes past the end; a shorter one leaves the tail zero.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[length];
                answer[0] = (byte)start_frame.GetValue();
                // The byte sequence from GetValue is reversed with LINQ, and its first ten bytes
                // go to offsets 1–10.
                Buffer.BlockCopy(config_frame.GetValue().Reverse().ToArray(), 0, answer, 1, 10);
                for (int i = 0; i < LUT_Coefficients.Length; i++)
                    answer[i + 11] = LUT_Coefficients[i];

                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Only START is reset. config_frame and the LUT contents survive.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
            }

            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => config_frame.limit));
                text.Append(LogField(() => config_frame.seglength));
                text.Append(LogField(() => config_frame.shift));
                text.Append(LogField(() => config_frame.usehalf));

                // Reports the LUT length in bytes, 16384 by default, without the division by four
                // that WIN and TimePath apply.
                text.Append(LogText($"Количество коэффициентов - {LUT_Coefficients.Length}"));
                text.Append(LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }
        }


        /// <summary>
        /// Block for DEST 9 with a 483-byte frame: START (1 byte), CONF (2 bytes) and 480
        /// coefficient bytes.
        /// </summary>
        [BitfieldName("TimePath")]
        public class TimePath : SchedulerBlocks.ISchedulerBlock
        {

            /// <summary>
            /// Same START layout as the blocks without start_en: bits 7 to 4 are start, bypass,
            /// stop and reset.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
            }

            /// <summary>
            /// Two-byte register with one 16-bit step_resp field.
            /// </summary>
            public class CONF : Register
            {
                public OneField step_resp;
                public CONF()
                {
                    length = 2;
                    step_resp = new OneField(this, 0, 16);
                }
            }


            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public CONF conf_frame = new CONF();
            /// <summary>
            /// GetBytes copies exactly 480 bytes from this array, so it must hold at least 480 or
            /// Buffer.BlockCopy throws. Bytes beyond the 480th are not sent.
            /// </summary>
            public byte[] coefficients = new byte[480];

            public TimePath()
            {
                DEST = 9;
                length = 483;
            }

            /// <summary>
            /// One-byte START frame, like every block's GetConfByte.
            /// </summary>
            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// START goes to byte 0 and CONF to bytes 1–2, most significant first on a
            /// little-endian host (step_resp = 0x1234 gives 12 34). The coefficients fill bytes
            /// 3–482.
            /// </summary>
            public byte[] GetBytes()
            {
                var answer = new byte[483];
                var source = BitConverter.GetBytes(start_frame.GetValue());
                var sourcechar = new byte[1];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 1);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, 0, 1);

                source = BitConverter.GetBytes(conf_frame.GetValue());
                sourcechar = new byte[2];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 2);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                Buffer.BlockCopy(sourcechar, 0, answer, 1, 2);

                Buffer.BlockCopy(coefficients, 0, answer, 3, 480);

                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }


            /// <summary>
            /// coefficients becomes a zeroed array of 1 &lt;&lt; 9 = 512 bytes. conf_frame keeps
            /// its value.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                coefficients = new byte[1 << 9];
            }


            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => conf_frame.step_resp));

                // Integer division by four: 480 bytes shows as 120 coefficients, and 512 bytes
                // shows as 128.
                text.Append(LogText($"Количество коэффициентов - {coefficients.Length / 4}"));
                text.Append(LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

        }

        /// <summary>
        /// Block for DEST 10 with a 34-byte frame: START, BITCONFIGS, then four 8-byte registers
        /// that each hold two 32-bit fields.
        /// </summary>
        [BitfieldName("VBW")]
        public class VBW : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// START with start_en in bit 3, preset to 1, and the reserved field in bits 0–2.
            /// </summary>
            public class START : Register
            {
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                public OneField start_en;

                OneField reserved;

                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    start_en = new OneField(this, 3, 1);
                    reserved = new OneField(this, 0, 3);

                    start_en.value = 1;
                }
            }


            // 00 BitConfigs 1 Байт
            public class BITCONFIGS : Register
            {
                public OneField vbw_ready;
                public OneField qhval;
                public OneField r3;
                public OneField r4;

                public OneField qbypass;
                public OneField fbypass;
                public OneField tbypass;
                public OneField dftps2;

                /// <summary>
                /// Bit map: qbypass 0, fbypass 1, tbypass 2, dftps2 3, vbw_ready 4, qhval 5, r3 6,
                /// r4 7. All eight bits are public fields.
                /// </summary>
                public BITCONFIGS()
                {
                    length = 1;
                    r4 = new OneField(this, 7, 1);
                    r3 = new OneField(this, 6, 1);
                    qhval = new OneField(this, 5, 1);
                    vbw_ready = new OneField(this, 4, 1);

                    dftps2 = new OneField(this, 3, 1);
                    tbypass = new OneField(this, 2, 1);
                    fbypass = new OneField(this, 1, 1);
                    qbypass = new OneField(this, 0, 1);
                }
            }


            // 01 F1 8 Байт fstep + ffftlen
            public class F1 : Register
            {
                public OneField fstep;
                public OneField ffftlen;

                /// <summary>
                /// fstep sits in the high 32 bits and ffftlen in the low 32. GetBytes sends ffftlen
                /// first.
                /// </summary>
                public F1()
                {
                    length = 8;
                    fstep = new OneField(this, 32, 32);
                    ffftlen = new OneField(this, 0, 32);
                }
            }

            // 02 F2 8 Байт fa1 + fb0
            public class F2 : Register
            {
                public OneField fa1;
                public OneField fb0;

                /// <summary>
                /// fa1 sits in the high half and fb0 in the low half, so fb0 is sent first.
                /// </summary>
                public F2()
                {
                    length = 8;
                    fa1 = new OneField(this, 32, 32);
                    fb0 = new OneField(this, 0, 32);
                }
            }


            // 03 Q1 8 Байт qhold + qstep
            public class Q1 : Register
            {
                public OneField qstep;
                public OneField qhold;

                /// <summary>
                /// qstep sits in the high half and qhold in the low half, so qhold is sent first.
                /// </summary>
                public Q1()
                {
                    length = 8;
                    qstep = new OneField(this, 32, 32);
                    qhold = new OneField(this, 0, 32);
                }
            }

            // 04 Q2 8 Байт qkd + qkc
            public class Q2 : Register
            {
                public OneField qkc;
                public OneField qkd;

                /// <summary>
                /// qkc sits in the high half and qkd in the low half, so qkd is sent first.
                /// </summary>
                public Q2()
                {
                    length = 8;
                    qkc = new OneField(this, 32, 32);
                    qkd = new OneField(this, 0, 32);
                }
            }




            public byte DEST
            {
                get; set;
            }
            public uint length
            {
                get; set;
            }

            public START start_frame = new START();
            public BITCONFIGS bitconfigs = new BITCONFIGS();
            public F1 f1 = new F1();
            public F2 f2 = new F2();
            public Q1 q1 = new Q1();
            public Q2 q2 = new Q2();


            public VBW()
            {
                DEST = 10;
                length = 34;
            }


            /// <summary>
            /// On a little-endian host, the reversal makes sourcechar big-endian, with the high
            /// 32-bit field in indexes 0–3 and the low field in 4–7. Copying indexes 4–7 before 0–3
            /// sends the low field first, while each field stays most significant first. For
            /// example, fstep = 1 and ffftlen = 2 give bytes 2–9 as 00 00 00 02 00 00 00 01.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] answer = new byte[length];
                byte[] source;
                byte[] sourcechar;
                // START and BITCONFIGS are one byte each. The reversal runs only on a big-endian
                // host, so source[0] is the low byte on either kind of host.
                source = BitConverter.GetBytes(start_frame.GetValue());
                if (!BitConverter.IsLittleEndian) { Array.Reverse(source); }
                answer[0] = source[0];

                source = BitConverter.GetBytes(bitconfigs.GetValue());
                if (!BitConverter.IsLittleEndian) { Array.Reverse(source); }
                answer[1] = source[0];

                source = BitConverter.GetBytes(f1.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[2] = sourcechar[4];
                answer[3] = sourcechar[5];
                answer[4] = sourcechar[6];
                answer[5] = sourcechar[7];
                answer[6] = sourcechar[0];
                answer[7] = sourcechar[1];
                answer[8] = sourcechar[2];
                answer[9] = sourcechar[3];

                // The same word-swapped copy repeats at offsets 10–17 for F2, 18–25 for Q1 and
                // 26–33 for Q2, for 2 + 4 × 8 = 34 bytes in all.
                source = BitConverter.GetBytes(f2.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[10] = sourcechar[4];
                answer[11] = sourcechar[5];
                answer[12] = sourcechar[6];
                answer[13] = sourcechar[7];
                answer[14] = sourcechar[0];
                answer[15] = sourcechar[1];
                answer[16] = sourcechar[2];
                answer[17] = sourcechar[3];

                source = BitConverter.GetBytes(q1.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[18] = sourcechar[4];
                answer[19] = sourcechar[5];
                answer[20] = sourcechar[6];
                answer[21] = sourcechar[7];
                answer[22] = sourcechar[0];
                answer[23] = sourcechar[1];
                answer[24] = sourcechar[2];
                answer[25] = sourcechar[3];

                source = BitConverter.GetBytes(q2.GetValue());
                sourcechar = new byte[8];
                Buffer.BlockCopy(source, 0, sourcechar, 0, 8);
                if (BitConverter.IsLittleEndian) { Array.Reverse(sourcechar); }
                answer[26] = sourcechar[4];
                answer[27] = sourcechar[5];
                answer[28] = sourcechar[6];
                answer[29] = sourcechar[7];
                answer[30] = sourcechar[0];
                answer[31] = sourcechar[1];
                answer[32] = sourcechar[2];
                answer[33] = sourcechar[3];

                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Replaces all six registers, so start_en returns to 1 and every other field returns
            /// to its default.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                bitconfigs = new BITCONFIGS();
                f1 = new F1();
                f2 = new F2();
                q1 = new Q1();
                q2 = new Q2();
            }

            /// <summary>
            /// One-byte START frame. By default it carries start_en = 1.
            /// </summary>
            public byte[] GetConfByte()
            {
                var answer = new byte[] { (byte)start_frame.GetValue() };
                SchedulerBlocks.InsertDummyPrefix(ref answer);
                return answer;
            }

            /// <summary>
            /// Lists every field of all six registers, then the last DDR_Emulator data.
            /// </summary>
            public string TextView()
            {
                var text = new StringBuilder();
                text.Append(LogBlock(this));

                text.Append(LogField(() => start_frame.start));
                // Of the three blocks with start_en, only this dump lists it.
                text.Append(LogField(() => start_frame.start_en));
                text.Append(LogField(() => start_frame.stop));
                text.Append(LogField(() => start_frame.reset));
                text.Append(LogField(() => start_frame.bypass));

                text.Append(LogField(() => bitconfigs.dftps2));
                text.Append(LogField(() => bitconfigs.fbypass));
                text.Append(LogField(() => bitconfigs.qbypass));
                text.Append(LogField(() => bitconfigs.tbypass));
                text.Append(LogField(() => bitconfigs.vbw_ready));
                text.Append(LogField(() => bitconfigs.qhval));
                text.Append(LogField(() => bitconfigs.r3));
                text.Append(LogField(() => bitconfigs.r4));

                text.Append(LogField(() => f1.ffftlen));
                text.Append(LogField(() => f1.fstep));

                text.Append(LogField(() => f2.fa1));
                text.Append(LogField(() => f2.fb0));

                text.Append(LogField(() => q1.qhold));
                text.Append(LogField(() => q1.qstep));

                text.Append(LogField(() => q2.qkc));
                text.Append(LogField(() => q2.qkd));
                text.Append(LogConfig(DDR_Emulator.LastData));


                return text.ToString();
            }



        }




    }
}
