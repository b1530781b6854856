/*
 * Builds the byte payloads and text dumps for a set of scheduler blocks, each kept as a shared
 * static instance that implements SchedulerBlocks.ISchedulerBlock. Most blocks hold small Register
 * subclasses whose Bitfields give named fields fixed bit ranges. GetBytes reads each register's
 * packed value through GetValue and puts the one-byte START register first when there is one.
 * AT_CONF, HOST_EVENT and OB_TEST return their bytes as they are, while the other five blocks pass
 * the finished array to SchedulerBlocks.InsertDummyPrefix. GetConfByte sends only the START byte.
 * Init swaps in fresh instances, so any caller still holding an old reference keeps the old state.
 */
using System;
using System.Linq;
using System.Text;

using Bitfield = BelnoLin.BitFieldConstructor.BitFieldThatSucks_old.Register.OneField;
using static BelnoLin.BitFieldConstructor.BitFieldThatSucks_old;

namespace BelnoLin.SchedulerAbstract
{
    public static class AnalogPointBlocks
    {
        /// <summary>
        /// These static fields are built once when the type is first used. Init rebuilds them, so
        /// code should read them through these fields rather than caching the objects.
        /// </summary>
        public static AT_CONF _AT_CONF = new AT_CONF();
        public static HOST_EVENT _HOST_EVENT = new HOST_EVENT();
        public static OB_TEST _OB_TEST = new OB_TEST();
        public static NCO_HB_ANALOG _NCO_HB_ANALOG = new NCO_HB_ANALOG();
        public static INPUT_SWITCH _INPUT_SWITCH = new INPUT_SWITCH();
        public static GAIN_HOST _GAIN_HOST = new GAIN_HOST();
        public static INVERSE _INVERSE = new INVERSE();
        public static FILT_CORR _FILT_CORR = new FILT_CORR();

        /// <summary>
        /// Puts every block back to its constructor defaults by making new objects. This is not the
        /// same as calling each block's Clear. For example, FILT_CORR comes back with an empty
        /// conf_bytes here, whereas its Clear gives it 54 zero bytes.
        /// </summary>
        public static void Init()
        {
            _AT_CONF = new AT_CONF();
            _HOST_EVENT = new HOST_EVENT();

            _NCO_HB_ANALOG = new NCO_HB_ANALOG();
            _INPUT_SWITCH = new INPUT_SWITCH();
            _GAIN_HOST = new GAIN_HOST();
            _INVERSE = new INVERSE();
            _FILT_CORR = new FILT_CORR();
            _OB_TEST = new OB_TEST();

        }

        [BitfieldName("ATConf")]
        public class AT_CONF : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// The 32-bit register that is the whole payload of this block. span_num takes bits 0–7
            /// and at_num takes bits 8–31, so together they fill all 4 bytes exactly.
            /// </summary>
            public DATA at_data = new DATA();

            public class DATA : Register
            {
                public Bitfield span_num;
                public Bitfield at_num;
                public DATA() : base()
                {
                    this.length = 4;
                    this.span_num = new Bitfield(this, bitOffset: 0, bitLength: 8);
                    this.at_num = new Bitfield(this, bitOffset: 8, bitLength: 24);
                }
            }

            /// <summary>
            /// The destination codes in this file are 3 for AT_CONF, HOST_EVENT and OB_TEST, 1 for
            /// NCO_HB_ANALOG, 2 for INPUT_SWITCH, 4 for GAIN_HOST, 5 for INVERSE and 7 for
            /// FILT_CORR.
            /// </summary>
            public byte DEST { get; set; }
            public uint length { get; set; }

            public AT_CONF()
            {
                DEST = 3;
                // Copied from the register when the block is built (4), so it is not updated if
                // at_data is swapped out later.
                this.length = at_data.length;
            }

            // интерфейсы
            public byte[] GetBytes()
            {
                // BitConverter lays out the value in host byte order. Only the first 4 bytes are
                // kept. On a little-endian host those are the 4 low-order bytes, and reversing
                // them puts the most significant byte first. For a value of 0x00000A05 (at_num
                // 0x0A, span_num 0x05) the result is 00 00 0A 05.
                byte[] byts = BitConverter.GetBytes(at_data.GetValue());
                byte[] bts = new byte[4];
                Buffer.BlockCopy(byts, 0, bts, 0, 4);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bts);
                }
                return bts;
            }
            /// <summary>
            /// Does nothing, so at_data keeps its field values until Init replaces the whole block.
            /// </summary>
            public void Clear()
            {
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                // The log gets a block header sized by length, then a fixed note, then whatever
                // DDR_Emulator.LastData holds when this is called.
                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this, (int)this.length));

                text.Append(SchedulerDataTypes.AssistantStuff.LogText($"Тут просто отправляем пустой байт"));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }
        }

        [BitfieldName("HOST Event")]
        public class HOST_EVENT : SchedulerBlocks.ISchedulerBlock
        {
            public byte DEST { get; set; }
            public uint length { get; set; }

            public HOST_EVENT()
            {
                DEST = 3;
                // Always one byte long, and the payload is always a single zero byte with no
                // prefix added.
                this.length = 1;
            }

            // интерфейсы
            public byte[] GetBytes()
            {
                return new byte[1];
            }
            public void Clear()
            {
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this, (int)this.length));

                text.Append(SchedulerDataTypes.AssistantStuff.LogText($"Тут просто отправляем пустой байт"));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }
        }

        [BitfieldName("OB")]
        public class OB_TEST : SchedulerBlocks.ISchedulerBlock
        {
            public byte DEST { get; set; }
            public uint length { get; set; }

            /// <summary>
            /// Raw payload that callers fill in directly. It stays null until assigned, and
            /// GetBytes returns this same array without copying it or adding a prefix.
            /// </summary>
            public byte[] data;

            public OB_TEST()
            {
                DEST = 3;
                // Fixed at 1 whatever data holds. TextView sizes its header from data.Length
                // instead.
                this.length = 1;
            }

            // интерфейсы
            public byte[] GetBytes()
            {
                return data;
            }
            public void Clear()
            {
            }
            /// <summary>
            /// Reads data.Length, so data must be assigned before this runs, or a
            /// NullReferenceException is thrown. Unlike the other blocks, it does not append
            /// LogConfig.
            /// </summary>
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this, data.Length));

                text.Append(SchedulerDataTypes.AssistantStuff.LogText($"Тут отправляется {this.data.Length} байт") + Environment.NewLine);

                return text.ToString();
            }
        }

        [BitfieldName("NCOHB Analog")]
        public class NCO_HB_ANALOG : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// The block is two registers sent back to back: the one-byte START, then the five-byte
            /// CFG1.
            /// </summary>
            public START start_frame = new START();
            public CFG1 cfg1_frame = new CFG1();

            public byte DEST { get; set; }
            public uint length { get; set; }

            public NCO_HB_ANALOG() : base()
            {
                DEST = 1;

                // 1 + 5 = 6 bytes. GetBytes allocates its output from this value.
                this.length = start_frame.length + cfg1_frame.length;
            }
                        
            public byte[] GetBytes()
            {
                // Keeps the first 5 bytes of CFG1's value. On a little-endian host those are the
                // low 40 bits, and reversing them sends them most significant byte first. With
                // control = 0x01 and p_startAP = 0x12345678, data becomes 12 34 56 78 01.
                byte[] data1 = BitConverter.GetBytes(cfg1_frame.GetValue());
                byte[] data = new byte[5];
                Buffer.BlockCopy(data1, 0, data, 0, 5);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                
                // Layout is START at index 0, then CFG1 at indices 1–5. The cast keeps only the
                // low 8 bits of the START value.
                byte[] bt = new byte[length];
                bt[0] = (byte)start_frame.GetValue();
                Buffer.BlockCopy(data, 0, bt, 1, 5);

                // bt is passed by reference, so the array returned is whatever the helper leaves
                // in bt.
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }
            /// <summary>
            /// Carries only the START byte, with the same prefix step. This lets the start, stop,
            /// reset and bypass bits be sent without the configuration bytes.
            /// </summary>
            public byte[] GetConfByte()
            {
                byte[] bt = new byte[1];
                bt[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }

            /// <summary>
            /// Makes new register objects, so every field goes back to its initial value.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                cfg1_frame = new CFG1();
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                // Logs the four START flags, then the CFG1 fields, then the last emulator data.
                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.start));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.stop));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.reset));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.bypass));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => cfg1_frame.p_startAP));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => cfg1_frame.control));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

            /// <summary>
            /// Карта данных для регистра "START"
            /// </summary>
            public class START : Register
            {
                public Bitfield start;
                public Bitfield bypass;
                public Bitfield stop;
                public Bitfield reset;

                Bitfield reserved;

                public START() : base()
                {
                    this.length = 1;
                    // The four control flags take bits 7 down to 4 and the reserved field takes
                    // bits 0–3, so the byte is fully mapped. The same layout is repeated in each
                    // block's own START class.
                    this.start = new Bitfield(this, bitOffset: 7, bitLength: 1);
                    this.bypass = new Bitfield(this, bitOffset: 6, bitLength: 1);
                    this.stop = new Bitfield(this, bitOffset: 5, bitLength: 1);
                    this.reset = new Bitfield(this, bitOffset: 4, bitLength: 1);

                    this.reserved = new Bitfield(this, bitOffset: 0, bitLength: 4);
                }
            }


            public class CFG1 : Register
            {
                public Bitfield p_startAP;
                public Bitfield control;

                public CFG1() : base()
                {
                    this.length = 5;
                    // control takes bits 0–5 and p_startAP takes bits 8–39. Bits 6–7 have no
                    // field, and the 40 bits mapped fill the 5-byte length.
                    this.p_startAP = new Bitfield(this, bitOffset: 8, bitLength: 32);
                    this.control = new Bitfield(this, bitOffset: 0, bitLength: 6);
                }
            }
        }

        [BitfieldName("Input Switch")]
        public class INPUT_SWITCH : SchedulerBlocks.ISchedulerBlock
        {
            public START start_frame = new START();
            public POSITION position_frame = new POSITION();

            public byte DEST { get; set; }
            public uint length { get; set; }

            public INPUT_SWITCH() : base()
            {
                DEST = 2;

                // 1 + 1 = 2 bytes: START followed by POSITION.
                this.length = start_frame.length + position_frame.length;
            }

            public byte[] GetBytes()
            {
                byte[] bts = new byte[2];
                // Each register is a single byte here, so no byte-order handling is needed. Each
                // value is simply cast down to its low 8 bits.
                bts[0] = (byte)start_frame.GetValue();
                bts[1] = (byte)position_frame.GetValue();

                SchedulerBlocks.InsertDummyPrefix(ref bts);

                return bts;
            }
            public byte[] GetConfByte()
            {
                byte[] bt = new byte[1];
                bt[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }

            /// <summary>
            /// Resets both registers by making new objects.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                position_frame = new POSITION();
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.start));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.stop));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.reset));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.bypass));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => position_frame.adc_sel));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => position_frame.type_sel));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

            /// <summary>
            /// Карта данных для регистра "InS. START"
            /// </summary>
            public class START : Register
            {
                public Bitfield start;
                public Bitfield bypass;
                public Bitfield stop;
                public Bitfield reset;
                Bitfield reserved;

                public START() : base()
                {
                    this.length = 1;
                    this.start = new Bitfield(this, bitOffset: 7, bitLength: 1);
                    this.bypass = new Bitfield(this, bitOffset: 6, bitLength: 1);
                    this.stop = new Bitfield(this, bitOffset: 5, bitLength: 1);
                    this.reset = new Bitfield(this, bitOffset: 4, bitLength: 1);

                    this.reserved = new Bitfield(this, bitOffset: 0, bitLength: 4);
                }
            }

            /// <summary>
            /// Карта данных для регистра "InS. Position"
            /// </summary>
            public class POSITION : Register
            {
                public Bitfield adc_sel;
                public Bitfield type_sel;
                private readonly Bitfield reserved;


                public POSITION() : base()
                {
                    this.length = 1;
                    // adc_sel takes bits 0–1 and type_sel takes bits 2–3. No other bits of the
                    // byte are given a field here.
                    this.adc_sel = new Bitfield(this, bitOffset: 0, bitLength: 2);
                    this.type_sel = new Bitfield(this, bitOffset: 2, bitLength: 2);
                }

            }

        }

        [BitfieldName("GAIN")]
        public class GAIN_HOST : SchedulerBlocks.ISchedulerBlock
        {
            public START start_frame = new START();
            public GAIN gain_frame = new GAIN();

            public byte DEST { get; set; }
            public uint length { get; set; }

            public GAIN_HOST() : base()
            {
                DEST = 4;

                // 1 + 6 = 7 bytes: START followed by the six-byte GAIN register.
                this.length = start_frame.length + gain_frame.length;
            }


            public byte[] GetBytes()
            {
                // Keeps the first 6 bytes of the GAIN value, which are the low 48 bits on a
                // little-endian host, and reverses them so the most significant byte comes first.
                // bitshift, at bits 40–43, therefore lands in the first of these six bytes.
                byte[] data1 = BitConverter.GetBytes(gain_frame.GetValue());
                byte[] data = new byte[6];
                Buffer.BlockCopy(data1, 0, data, 0, 6);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                
                // GAIN goes into indices 1–6 first, and then index 0 is set to the START byte.
                // Both writes target separate slots, so their order does not matter.
                byte[] bt = new byte[length];
                Buffer.BlockCopy(data, 0, bt, 1, 6);
                bt[0] = (byte)start_frame.GetValue();

                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }
            public byte[] GetConfByte()
            {
                byte[] bt = new byte[1];
                bt[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }

            /// <summary>
            /// Resets only the gain register. start_frame keeps its current flag values.
            /// </summary>
            public void Clear()
            {
                gain_frame = new GAIN();
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.start));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.stop));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.reset));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.bypass));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => gain_frame.gain));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => gain_frame.bitshift));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

            public class START : Register
            {
                public Bitfield start;
                public Bitfield bypass;
                public Bitfield stop;
                public Bitfield reset;
                Bitfield reserved;

                public START() : base()
                {
                    this.length = 1;
                    this.start = new Bitfield(this, bitOffset: 7, bitLength: 1);
                    this.bypass = new Bitfield(this, bitOffset: 6, bitLength: 1);
                    this.stop = new Bitfield(this, bitOffset: 5, bitLength: 1);
                    this.reset = new Bitfield(this, bitOffset: 4, bitLength: 1);

                    this.reserved = new Bitfield(this, bitOffset: 0, bitLength: 4);
                }
            }

            public class GAIN : Register
            {
                public Bitfield bitshift;
                public Bitfield gain;

                public GAIN() : base()
                {
                    this.length = 6;
                    // gain takes the low 40 bits and bitshift takes bits 40–43. That is 44 of the
                    // 48 bits that the 6-byte length allows.
                    this.gain = new Bitfield(this, bitOffset: 0, bitLength: 40);
                    this.bitshift = new Bitfield(this, bitOffset: 40, bitLength: 4);
                }
            }
        }
        [BitfieldName("INVERSE")]
        public class INVERSE : SchedulerBlocks.ISchedulerBlock
        {
            public START start_frame = new START();

            public byte DEST { get; set; }
            public uint length { get; set; }


            public INVERSE()
            {
                DEST = 5;

                // This block is only its START register, so its length is 1.
                this.length = start_frame.length;
            }
            public byte[] GetBytes()
            {
                // With length 1, only the first byte of the value is copied. Reversing a
                // one-element array changes nothing, so the payload before the prefix is just the
                // low byte of START, the same as GetConfByte produces.
                byte[] data1 = BitConverter.GetBytes(start_frame.GetValue());
                byte[] data = new byte[length];
                Buffer.BlockCopy(data1, 0, data, 0, (int)length);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }

                SchedulerBlocks.InsertDummyPrefix(ref data);

                return data;
            }
            public byte[] GetConfByte()
            {
                byte[] bt = new byte[1];
                bt[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }
            public void Clear()
            {
                start_frame = new START();
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.start));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.stop));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.reset));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.bypass));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

            /// <summary>
            /// Карта данных для регистра "INVERSE START"
            /// </summary>
            public class START : Register
            {
                public Bitfield start;
                public Bitfield bypass;
                public Bitfield stop;
                public Bitfield reset;
                Bitfield reserved;

                public START() : base()
                {
                    this.length = 1;
                    this.start = new Bitfield(this, bitOffset: 7, bitLength: 1);
                    this.bypass = new Bitfield(this, bitOffset: 6, bitLength: 1);
                    this.stop = new Bitfield(this, bitOffset: 5, bitLength: 1);
                    this.reset = new Bitfield(this, bitOffset: 4, bitLength: 1);
                    this.reserved = new Bitfield(this, bitOffset: 0, bitLength: 4);
                }
            }

        }


        [BitfieldName("Filter COrrector")]
        public class FILT_CORR : SchedulerBlocks.ISchedulerBlock
        {
            /// <summary>
            /// Raw configuration bytes sent after the START byte. The array is empty until it is
            /// assigned or until Clear runs.
            /// </summary>
            public byte[] conf_bytes = new byte[0];
            public START start_frame = new START();

            public byte DEST { get; set; }
            public uint length { get; set; }

            public FILT_CORR() : base()
            {
                DEST = 7;

                // A fixed value that is not derived from conf_bytes. GetBytes sizes its output
                // from conf_bytes.Length instead.
                this.length = 489;
            }

            public byte[] GetBytes()
            {
                byte[] func_bytes = this.conf_bytes;

                // The output is conf_bytes.Length + 1 bytes before the prefix, with START at index
                // 0. When conf_bytes is empty the result is just the START byte, and after Clear
                // it is 55 bytes.
                byte[] bt = new byte[func_bytes.Length + 1];
                Buffer.BlockCopy(func_bytes, 0, bt, 1, func_bytes.Length);
                bt[0] = (byte)start_frame.GetValue();

                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }
            public byte[] GetConfByte()
            {
                byte[] bt = new byte[1];
                bt[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref bt);

                return bt;
            }

            /// <summary>
            /// Resets the START flags and replaces conf_bytes with 54 zero bytes, which is a
            /// different state from what a new instance or Init gives.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                conf_bytes = new byte[54];
            }
            public string TextView()
            {
                StringBuilder text = new StringBuilder();

                text.Append(SchedulerDataTypes.AssistantStuff.LogBlock(this));

                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.start));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.stop));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.reset));
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => start_frame.bypass));
                
                // Logs the whole conf_bytes array as one field, between the START flags and the
                // last emulator data.
                text.Append(SchedulerDataTypes.AssistantStuff.LogField(() => conf_bytes));

                text.Append(SchedulerDataTypes.AssistantStuff.LogConfig(DDR_Emulator.LastData));

                return text.ToString();
            }

            public class START : Register
            {
                public Bitfield start;
                public Bitfield bypass;
                public Bitfield stop;
                public Bitfield reset;
                Bitfield reserved;

                public START() : base()
                {
                    this.length = 1;
                    this.start = new Bitfield(this, bitOffset: 7, bitLength: 1);
                    this.bypass = new Bitfield(this, bitOffset: 6, bitLength: 1);
                    this.stop = new Bitfield(this, bitOffset: 5, bitLength: 1);
                    this.reset = new Bitfield(this, bitOffset: 4, bitLength: 1);
                    this.reserved = new Bitfield(this, bitOffset: 0, bitLength: 4);
                }
            }
        }
    }
}
