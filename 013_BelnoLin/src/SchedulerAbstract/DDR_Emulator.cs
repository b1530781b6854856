/*
 * Emulates a DDR memory image in three static byte buffers: AXI DMA descriptors, analog point data
 * and digital point data. Each buffer is a MemoryField that appends blocks while tracking a byte
 * count and a bit-based address. Reconfig checks and sets the offsets and sizes of the three
 * regions, rebuilds them through ClearDDR and resizes their arrays. GetBytes and CreateDump
 * assemble the same image: a 64-byte header holding Marker, the first descriptor address and the
 * address of the last descriptor block, then the three buffers in order. All state is static and
 * shared, so every caller reads and changes one image, and LastData holds the newest block added
 * to any buffer.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelnoLin.SchedulerAbstract
{
    public static class DDR_Emulator
    {
        static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Default base of the emulated memory; every absolute address written into the header is
        /// this base plus a region offset.
        /// </summary>
        static ulong _ba = 0x80000000;
        public static ulong BASE_ADDRESS { get { return DDR_Emulator._ba; } set { DDR_Emulator._ba = value; } }
        /// <summary>
        /// Absolute address of the descriptor region: with the defaults, 0x80000000 + 0x18 gives
        /// 0x80000018.
        /// </summary>
        public static ulong FirstD { get { return BASE_ADDRESS + AXI_DMA_shift; } }

        /// <summary>
        /// Offset and size pairs for the three regions. With the defaults each region starts where
        /// the previous one ends (0x18 + 0x200 = 0x218, 0x218 + 0x200 = 0x418); Reconfig replaces
        /// these values.
        /// </summary>
        public static ulong AXI_DMA_shift = 0x000000018;
        public static ulong AXI_DMA_size = 0x00000200;

        public static ulong Analog_Point_Config_shift = 0x000000218;
        public static ulong Analog_Point_Config_size = 0x00000200;
        public static ulong Digital_Point_Config_shift = 0x000000418;
        public static ulong Digital_Point_Config_size = 0x00000200;


        /// <summary>
        /// Written as the first eight bytes of the header.
        /// </summary>
        public static ulong Marker = 0x00000000;
        /// <summary>
        /// Set by MemoryField.Add to the block it just copied, whichever buffer received it; the
        /// scheduler blocks' TextView methods log it.
        /// </summary>
        public static byte[] LastData = new byte[0];

        public enum DumpType
        {
            Binary,
            Text,
            Both
        }
        /// <summary>
        /// Writes the image to binary_dma.bin, binary_dma.mem or both in the working directory,
        /// replacing any existing files of those names.
        /// </summary>
        public static void CreateDump(DumpType type)
        {
            if (type == DumpType.Binary || type == DumpType.Both)
            {
                using (var fs = new BinaryWriter(File.Open("binary_dma.bin", FileMode.Create)))
                {
                    var to_write = new List<byte>();
                    // BitConverter gives eight bytes per ulong in host byte order, so Marker,
                    // FirstD and the last-block address fill bytes 0 to 23 of the header.
                    var MarkerB = BitConverter.GetBytes(Marker);
                    to_write.AddRange(MarkerB);
                    var FDB = BitConverter.GetBytes(FirstD);
                    to_write.AddRange(FDB);
                    // last_block_address comes from current_address, which is counted in bits, so
                    // it is turned into bytes before it is added to the byte address.
                    var LDB = BitConverter.GetBytes(_AXI_DMA_Descriptors.last_block_address / 8 + BASE_ADDRESS + AXI_DMA_shift);
                    to_write.AddRange(LDB);
                    // Zero padding brings the header to 64 bytes, the same header size GetBytes
                    // reserves.
                    to_write.AddRange(new byte[64 - 24]);
                    to_write.AddRange(_AXI_DMA_Descriptors.data);
                    to_write.AddRange(_Analog_Point_Data.data);
                    to_write.AddRange(_Digital_Point_Data.data);
                    fs.Write(to_write.ToArray());
                }
            }

            if (type == DumpType.Text || type == DumpType.Both)
            {
                using (StreamWriter stream = new StreamWriter(File.Open("binary_dma.mem", FileMode.Create), Encoding.Default))
                {
                    var to_write = new List<byte>();
                    var MarkerB = BitConverter.GetBytes(Marker);
                    to_write.AddRange(MarkerB);
                    var FDB = BitConverter.GetBytes(FirstD);
                    to_write.AddRange(FDB);
                    var LDB = BitConverter.GetBytes(_AXI_DMA_Descriptors.last_block_address / 8 + BASE_ADDRESS + AXI_DMA_shift);
                    to_write.AddRange(LDB);
                    to_write.AddRange(new byte[64 - 24]);
                    to_write.AddRange(_AXI_DMA_Descriptors.data);
                    to_write.AddRange(_Analog_Point_Data.data);
                    to_write.AddRange(_Digital_Point_Data.data);
                    byte[] ToWrite = to_write.ToArray();
                    int a = 0;
                    string text;
                    int remains = ToWrite.Length % 4;
                    for (long i = 0; ((i) < ToWrite.Length - remains); i = i + 3 + 1)
                    {
                        text = string.Format("{0:x8}", (ToWrite[i + 3] << 24 | ToWrite[i + 2] << 16 | ToWrite[i + 1] << 8 | ToWrite[i + 0]) ) + Environment.NewLine;
                        stream.Write(text);
                        a = a + 4;
                    }
                    // When the image length is not a multiple of four, one more word is built from
                    // remains bytes and written without a newline.
                    if (remains > 0)
                    {
                        int last_word = 0;
                        for (int i = 1; i <= remains; i++)
                        {
                            last_word = last_word | (ToWrite[ToWrite.Length / 4 + i]) << (remains - i) * 8;
                        }
                        text = string.Format("{0:x8}", last_word);
                        stream.Write(text);
                    }


                }
            }

        }
        /// <summary>
        /// Builds the same image as the binary dump in one array. The header is laid out field by
        /// field at offsets 0, 8 and 16, bytes 24 to 63 stay zero, and the descriptor, analog and
        /// digital buffers follow from offset 64. The digital part is sized and copied by its
        /// Count, the number of bytes added so far, rather than by its array length.
        /// </summary>
        public static byte[] GetBytes()
        {
            var bytes = new byte[64 /*MarkerTotalSize*/ + _AXI_DMA_Descriptors.data.Length + _Analog_Point_Data.data.Length + _Digital_Point_Data.Count];

            var MarkerB = BitConverter.GetBytes(Marker);
            Buffer.BlockCopy(MarkerB, 0, bytes, 0, MarkerB.Length);

            var FDB = BitConverter.GetBytes(FirstD);
            Buffer.BlockCopy(FDB, 0, bytes, MarkerB.Length, FDB.Length);

            var LDB = BitConverter.GetBytes(_AXI_DMA_Descriptors.last_block_address / 8 + BASE_ADDRESS + AXI_DMA_shift);
            Buffer.BlockCopy(LDB, 0, bytes, MarkerB.Length + FDB.Length, LDB.Length);

            Buffer.BlockCopy(_AXI_DMA_Descriptors.data, 0, bytes, 64, _AXI_DMA_Descriptors.data.Length);

            Buffer.BlockCopy(_Analog_Point_Data.data, 0,
                bytes, 64 /*MarkerTotalSize*/ + _AXI_DMA_Descriptors.data.Length, _Analog_Point_Data.data.Length);

            Buffer.BlockCopy(_Digital_Point_Data.data, 0,
                bytes, 64 /*MarkerTotalSize*/ + _AXI_DMA_Descriptors.data.Length + _Analog_Point_Data.data.Length, _Digital_Point_Data.Count);

            return bytes;
        }
        /// <summary>
        /// Expects six values: descriptor offset and size, analog offset and size, digital offset
        /// and size. Each offset must lie at least the previous region's size past the previous
        /// offset, or a fatal log is written and an exception thrown. Example: offsets 0x18 and
        /// 0x218 with descriptor size 0x200 pass, since 0x218 − 0x18 is 0x200, not less than 0x200;
        /// a descriptor size of 0x201 would fail.
        /// </summary>
        public static bool Reconfig(ulong[] data)
        {
            if (data[2] - data[0] < data[1])
            {
                Log.Fatal("Пересекаются области памяти AXI DMA и аналоговых точек");
                throw new Exception("Пересекаются области памяти AXI DMA и аналоговых точек");
            }
            if ((data[4] - data[2]) < data[3])
            {
                Log.Fatal("Пересекаются области памяти аналоговых и цифровых точек");
                throw new Exception("Пересекаются области памяти аналоговых и цифровых точек");
            }
            // The offsets are set before ClearDDR so the new buffers take them as
            // base_address_shift; afterwards the arrays are replaced with ones of the new sizes,
            // discarding all contents.
            AXI_DMA_shift = data[0];
            Analog_Point_Config_shift = data[2];
            Digital_Point_Config_shift = data[4];
            ClearDDR();
            AXI_DMA_size = data[1];
            Analog_Point_Config_size = data[3];
            Digital_Point_Config_size = data[5];
            _AXI_DMA_Descriptors.data = new byte[AXI_DMA_size];
            _Analog_Point_Data.data = new byte[Analog_Point_Config_size];
            _Digital_Point_Data.data = new byte[Digital_Point_Config_size];
            return true;
        }

        /// <summary>
        /// The three live buffers; ClearDDR swaps them for new empty instances.
        /// </summary>
        public static AXI_DMA_Descriptors _AXI_DMA_Descriptors = new AXI_DMA_Descriptors();
        public static Analog_Point_Data _Analog_Point_Data = new Analog_Point_Data();
        public static Digital_Point_Data _Digital_Point_Data = new Digital_Point_Data();

        public static void ClearDDR()
        {
            _AXI_DMA_Descriptors = new AXI_DMA_Descriptors();
            _Analog_Point_Data = new Analog_Point_Data();
            _Digital_Point_Data = new Digital_Point_Data();

        }

        /// <summary>
        /// Append-only buffer: Count is the next free byte index, while current_address and
        /// last_block_address count bits.
        /// </summary>
        public abstract class MemoryField
        {           
            public byte[] data;
            public ulong size;
            public string name;
            public ulong base_address_shift;
            public ulong current_address;
            public ulong last_block_address;
            public int Count;
            public byte[] GetData()
            {
                // Returns only the bytes written so far, current_address / 8 of them.
                return data.Take((int)(current_address / 8)).ToArray();
            }
            public bool Add(byte[] data_byte)
            {
                try
                {
                    // Saved before the copy, so it marks the start of the block being added. After
                    // adding 3 and then 2 bytes, Count is 5, current_address is 40 and
                    // last_block_address is 24, which CreateDump turns into byte offset 3.
                    last_block_address = current_address;
                    // Buffer.BlockCopy throws ArgumentException when the block does not fit in the
                    // remaining space. That is logged as fatal and rethrown as a plain Exception;
                    // Count and current_address stay unchanged, but last_block_address has already
                    // moved.
                    Buffer.BlockCopy(data_byte, 0, data, this.Count, data_byte.Length);
                    this.Count += data_byte.Length;
                    current_address += (uint)(data_byte.Length * 8);
                    LastData = data_byte;
                    return true;
                }
                catch (ArgumentException)
                {
                    Log.Fatal("Переполнение буфера для " + this.GetType().Name);
                    throw new Exception("Переполнение буфера для " + this.GetType().Name);
                }
            }
            public void Clear()
            {
                current_address = 0x00000000;
                last_block_address = 0x00000000;
                this.Count = 0;
                // Allocates a zeroed array of the current size field.
                this.data = new byte[size];
           
            }
        }
        /// <summary>
        /// Each region constructor copies its size and offset from the static fields at
        /// construction time, so later changes to those fields reach only buffers built afterwards.
        /// </summary>
        public class AXI_DMA_Descriptors : MemoryField
        {
            public AXI_DMA_Descriptors()
            {
                size = AXI_DMA_size;
                name = "Буфер AXI DMA дескрипторов";
                Clear();
                base_address_shift = AXI_DMA_shift;
                current_address = 0x00000000;
            }
            
        }

        public class Analog_Point_Data : MemoryField
        {
            public Analog_Point_Data()
            {
                this.size = Analog_Point_Config_size;
                this.name = "Буфер аналоговых точек";
                Clear();
                this.base_address_shift = Analog_Point_Config_shift;
                this.current_address = 0x00000000;
                
            }
        }

        public class Digital_Point_Data : MemoryField
        {
            public Digital_Point_Data()
            {
                this.size = Digital_Point_Config_size;
                this.name = "Буфер цифровых точек";
                Clear();
                this.base_address_shift = Digital_Point_Config_shift;
                this.current_address = 0x00000000;
               
            }
        }
    }
}
