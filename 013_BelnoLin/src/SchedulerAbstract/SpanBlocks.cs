/*
 * Builds the byte images of two scheduler blocks, a DC corrector and a frequency counter, from
 * registers made of bit fields. SpanBlocks keeps one static instance of each, and Init replaces
 * both with fresh ones. Setting a field's value updates its register's value, which GetBytes then
 * packs in order: the one-byte start register first, then each configuration register's low bytes
 * with the most significant byte first, then, for the DC corrector only, the raw conf_bytes.
 * GetConfByte sends only the start byte, Clear rebuilds the registers with their default values,
 * and TextView logs chosen fields.
 */
using System;
using BelnoLin.BitFieldConstructor;
using BelnoLin.SchedulerDataTypes;

namespace BelnoLin.SchedulerAbstract
{
    public class SpanBlocks
    {
        /// <summary>
        /// These fields are public and writable, so anyone holding a reference from before Init
        /// keeps the old object and no longer sees changes made through SpanBlocks.
        /// </summary>
        public static DC_CORR _DC_CORR = new DC_CORR();
        public static FreqCounter _FreqCounter = new FreqCounter();

        /// <summary>
        /// Инициализируем блоки и чистим
        /// </summary>
        public static void Init()
        {
            // New objects discard every field value set on the previous blocks; the FreqCounter
            // start_en bit comes back as 1 from its START constructor.
            _DC_CORR = new DC_CORR();
            _FreqCounter = new FreqCounter();
        }
        /// <summary>
        /// DC corrector block
        /// </summary>
        [BitfieldName("DC Corrector")]
        public class DC_CORR : SchedulerBlocks.ISchedulerBlock
        {
            public DC_CORR()
            {
                DEST = 7;
                // 133 bytes = 1 start byte + 6 from cfg1 + 6 from cfg2 + 8 from cfg3 + 112 from
                // conf_bytes, which is exactly the layout GetBytes writes.
                length = 133;
            }
            public uint length { get; set; }
            /// <summary>
            /// 0x70 = 112 bytes, copied unchanged into BlockData[21..132]; if a shorter array is
            /// assigned here, the copy in GetBytes throws.
            /// </summary>
            public byte[] conf_bytes = new byte[0x70];
            /// <summary>
            /// Packs the registers at fixed offsets 0, 1, 7, 13 and 21. These offsets are
            /// hard-coded, so changing one register's byte length means moving every later offset
            /// and also length.
            /// </summary>
            public byte[] GetBytes()
            {
                var BlockData = new byte[length];
                //Запускаем алгоритм
                BlockData[0] = (byte)start_frame.GetValue();

                //Добавить конфигурирование
                var cfg1_frame_bytes = BitConverter.GetBytes(cfg1_frame.GetValue());
                // BitConverter returns all 8 bytes of the 64-bit value in machine order. On a
                // little-endian machine the first 6 are the low 6 bytes, and reversing them puts
                // the most significant byte first. For example, 0x010203040506 gives 06 05 04 03
                // 02 01, which is reversed to 01 02 03 04 05 06 at BlockData[1..6].
                var bytes = new byte[6];
                Buffer.BlockCopy(cfg1_frame_bytes, 0, bytes, 0, 6);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                Buffer.BlockCopy(bytes, 0, BlockData, 1, 6);

                var cfg2_frame_bytes = BitConverter.GetBytes(cfg2_frame.GetValue());
                bytes = new byte[6];
                Buffer.BlockCopy(cfg2_frame_bytes, 0, bytes, 0, 6);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                Buffer.BlockCopy(bytes, 0, BlockData, 7, 6);

                // cfg3 spans the full 64 bits, so all 8 bytes go out, at BlockData[13..20].
                var cfg3_frame_bytes = BitConverter.GetBytes(cfg3_frame.GetValue());
                bytes = new byte[8];
                Buffer.BlockCopy(cfg3_frame_bytes, 0, bytes, 0, 8);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                Buffer.BlockCopy(bytes, 0, BlockData, 13, 8);

                // The raw configuration fills the rest of the array: 21 + 112 = 133 = length.
                Buffer.BlockCopy(conf_bytes, 0, BlockData, 21, 112);

                // The array is passed by reference, so the method returns whatever
                // InsertDummyPrefix leaves in BlockData.
                SchedulerBlocks.InsertDummyPrefix(ref BlockData);
                return BlockData;
            }
            public byte DEST { get; set; }
            /// <summary>
            /// Builds only the start register byte, so the block can be started, stopped, reset or
            /// bypassed without resending its configuration; it goes through the same prefix step
            /// as GetBytes.
            /// </summary>
            public byte[] GetConfByte()
            {
                var BlockData = new byte[1];
                BlockData[0] = (byte)start_frame.GetValue();
                SchedulerBlocks.InsertDummyPrefix(ref BlockData);
                return BlockData;
            }
            #region Регистры и поля
            /// <summary>
            /// Replaces the four register objects rather than zeroing them, so OneField references
            /// taken from the old registers no longer affect what GetBytes sends.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                cfg1_frame = new cfg1();
                cfg2_frame = new cfg2();
                cfg3_frame = new cfg3();
            }
            public START start_frame = new START();
            public class START : BitFieldThatSucks_old.Register
            {
                public START()
                {
                    // length must be set before any field is created, because each OneField
                    // constructor checks the field's end against length * 8; here 1 byte gives 8
                    // bits.
                    length = 1;
                    // Fields sit at bits 7 (start), 6 (bypass), 5 (stop), 4 (reset) and 0-3
                    // (reserved); for example, start = 1 and reset = 1 give the byte 0x90.
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    reserved = new OneField(this, 0, 4);
                }
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                OneField reserved;
            }

            public cfg1 cfg1_frame = new cfg1();
            public class cfg1 : BitFieldThatSucks_old.Register
            {
                public cfg1()
                {
                    length = 6;
                    // A 42-bit field in a 6-byte register, so the top 6 of the 48 bits sent stay
                    // zero.
                    Correction_points = new OneField(this, 0, 42);
                }
                public OneField Correction_points;
            }

            public cfg2 cfg2_frame = new cfg2();
            public class cfg2 : BitFieldThatSucks_old.Register
            {
                public cfg2()
                {
                    length = 6;
                    Pinc_start = new OneField(this, 0, 48);
                }
                public OneField Pinc_start;
            }

            public cfg3 cfg3_frame = new cfg3();
            public class cfg3 : BitFieldThatSucks_old.Register
            {
                public cfg3()
                {
                    length = 8;
                    // Offset 0 with length 64 ends exactly at 64 = 8 * 8, the widest field a
                    // register allows.
                    Pinc_offset = new OneField(this, 0, 64);
                }
                public OneField Pinc_offset;
            }
            #endregion

            /// <summary>
            /// Collects a text report: the block itself, the listed start and configuration fields,
            /// then the configuration data from DDR_Emulator.LastData.
            /// </summary>
            public string TextView()
            {
                var patterns = new System.Text.StringBuilder();
                patterns.Append(AssistantStuff.LogBlock(this));
                patterns.Append(AssistantStuff.LogField(() => start_frame.start));
                patterns.Append(AssistantStuff.LogField(() => start_frame.stop));
                patterns.Append(AssistantStuff.LogField(() => start_frame.reset));
                patterns.Append(AssistantStuff.LogField(() => start_frame.bypass));
                patterns.Append(AssistantStuff.LogField(() => cfg1_frame.Correction_points));
                patterns.Append(AssistantStuff.LogField(() => cfg2_frame.Pinc_start));
                patterns.Append(AssistantStuff.LogField(() => cfg3_frame.Pinc_offset));
                patterns.Append(AssistantStuff.LogConfig(DDR_Emulator.LastData));
                return patterns.ToString();
            }

        }
        /// <summary>
        /// Частотомер
        /// </summary>
        [BitfieldName("Freq Counter")]
        public class FreqCounter : SchedulerBlocks.ISchedulerBlock
        {
            public FreqCounter()
            {
                DEST = 7;
                // 8 bytes = 1 start byte + 7 bytes of the Cfg register.
                length = 8;
            }
            public uint length { get; set; }
            public byte[] GetBytes()
            {
                var BlockData = new byte[length];
                BlockData[0] = (byte)start_frame.GetValue();

                var Cfg_frame_bytes = BitConverter.GetBytes(Cfg_frame.GetValue());
                // Cfg is 7 bytes, so only the low 7 bytes of its 64-bit value are taken and
                // reversed into BlockData[1..7], most significant first.
                var bytes = new byte[7];
                Buffer.BlockCopy(Cfg_frame_bytes, 0, bytes, 0, 7);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                Buffer.BlockCopy(bytes, 0, BlockData, 1, 7);

                SchedulerBlocks.InsertDummyPrefix(ref BlockData);
                return BlockData;
            }

            public byte DEST { get; set; }
            /// <summary>
            /// Returns just the start byte, so this block's control bits can be sent without the
            /// Cfg bytes.
            /// </summary>
            public byte[] GetConfByte()
            {
                var BlockData = new byte[1];

                BlockData[0] = (byte)start_frame.GetValue();

                SchedulerBlocks.InsertDummyPrefix(ref BlockData);
                return BlockData;
            }
            #region Регистры и поля
            public START start_frame = new START();
            public class START : BitFieldThatSucks_old.Register
            {
                public START()
                {
                    length = 1;
                    start = new OneField(this, 7, 1);
                    bypass = new OneField(this, 6, 1);
                    stop = new OneField(this, 5, 1);
                    reset = new OneField(this, 4, 1);
                    start_en = new OneField(this, 3, 1);
                    reserved = new OneField(this, 0, 3);
                    // start_en is set to 1 each time START is built, so a fresh or cleared block
                    // sends 0x08 as its start byte, with every other bit 0.
                    start_en.value = 1;
                }
                public OneField start;
                public OneField bypass;
                public OneField stop;
                public OneField reset;
                public OneField start_en;
                OneField reserved;
            }

            public Cfg Cfg_frame = new Cfg();
            public class Cfg : BitFieldThatSucks_old.Register
            {
                public Cfg()
                {
                    length = 7;
                    AveragePoints = new OneField(this, 0, 32);
                    Shift = new OneField(this, 32, 8);
                    // AveragePoints takes bits 0-31, Shift bits 32-39 and NSeg bits 40-55, ending
                    // at 56 = 7 * 8. After the byte reversal in GetBytes, NSeg lands in
                    // BlockData[1..2], Shift in BlockData[3] and AveragePoints in BlockData[4..7].
                    NSeg = new OneField(this, 40, 16);
                }
                public OneField AveragePoints;
                public OneField Shift;
                public OneField NSeg;
            }
            #endregion

            #region Конфигурирование

            /// <summary>
            /// Rebuilding start_frame restores start_en to 1 and zeroes every other field.
            /// </summary>
            public void Clear()
            {
                start_frame = new START();
                Cfg_frame = new Cfg();
            }
            #endregion

            /// <summary>
            /// Gives the same kind of report as the DC corrector, over four start fields and the
            /// three Cfg fields.
            /// </summary>
            public string TextView()
            {
                var patterns = new System.Text.StringBuilder();
                patterns.Append(AssistantStuff.LogBlock(this));
                patterns.Append(AssistantStuff.LogField(() => start_frame.start));
                patterns.Append(AssistantStuff.LogField(() => start_frame.stop));
                patterns.Append(AssistantStuff.LogField(() => start_frame.reset));
                patterns.Append(AssistantStuff.LogField(() => start_frame.bypass));
                patterns.Append(AssistantStuff.LogField(() => Cfg_frame.AveragePoints));
                patterns.Append(AssistantStuff.LogField(() => Cfg_frame.Shift));
                patterns.Append(AssistantStuff.LogField(() => Cfg_frame.NSeg));
                patterns.Append(AssistantStuff.LogConfig(DDR_Emulator.LastData));
                return patterns.ToString();
            }
        }

    }

}
