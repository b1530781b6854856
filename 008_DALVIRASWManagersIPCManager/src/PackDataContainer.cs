/*
 * Wraps a ConcurrentRangeQueue as a byte stream for packet fields. Write methods append values
 * through BitConverter in the machine's byte order, and the matching Read methods dequeue exactly
 * as many bytes back. The synchronous reads throw when too few bytes are queued. The Async
 * variants first poll every 10 ms until enough bytes arrive or the exit token is cancelled. One
 * side, such as the pipe reader task in PipeTransport, fills the container while another decodes
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.IPCManager
{
    public class PackDataContainer
    {
        private ConcurrentRangeQueue m_RangeQueue = new ConcurrentRangeQueue();
        /// <summary>
        /// Only the Async readers consult this token; the parameterless constructor uses None, so
        /// those readers wait indefinitely.
        /// </summary>
        private CancellationToken exitToken;

        public PackDataContainer(CancellationToken exitToken)
        {
            this.exitToken = exitToken;
        }

        public PackDataContainer()
        {
            exitToken = CancellationToken.None;
        }

        public void AddBytes(byte[] _Buffer)
        {
            m_RangeQueue.EnqueueRange(_Buffer);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when fewer than _Length bytes are queued.
        /// </summary>
        public byte[] ReadBytes(int _Length)
        {
            return m_RangeQueue.DequeueRange(_Length);
        }

        
        public async Task<byte[]> AsyncReadBytes(int _Length)
        {
            await AsyncLengthChecker(_Length);
            return m_RangeQueue.DequeueRange(_Length);
        }

        /// <summary>
        /// Rechecks Count every 10 ms until at least _Length bytes are queued. On cancellation it
        /// simply returns, so on a short queue the caller's DequeueRange then throws.
        /// </summary>
        private async Task AsyncLengthChecker(int _Length)
        {
            int length;
            lock (m_RangeQueue)
                length = m_RangeQueue.Count;

            while (length < _Length && !exitToken.IsCancellationRequested)
            {
                await Task.Delay(10);
                lock (m_RangeQueue)
                    length = m_RangeQueue.Count;
            }
        }

        public void Clear()
        {
            m_RangeQueue.Clear();
        }

        public void CopyTo(PackDataContainer container)
        {
            m_RangeQueue.CopyTo(container.m_RangeQueue);
        }

        /// <summary>
        /// Blocking counterpart with no token: it waits as long as it takes for _Length bytes.
        /// </summary>
        public void LengthChecker(int _Length)
        {
            int length;
            lock (m_RangeQueue)
                length = m_RangeQueue.Count;

            while (length < _Length)
            {
                Task.Delay(10).Wait();
                lock (m_RangeQueue)
                    length = m_RangeQueue.Count;
            }
        }

        public void WriteString(string _String)
        {
            // Framing is a 4-byte byte count followed by UTF-16 bytes, e.g. "AB" gives a prefix of
            // 4 and then 4 bytes; readers must use the matching encoding.
            byte[] l_Bytes = Encoding.Unicode.GetBytes(_String);
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(l_Bytes.Length));
            m_RangeQueue.EnqueueRange(l_Bytes);
        }
        public void WriteUTF8String(string _String)
        {
            byte[] l_Bytes = Encoding.UTF8.GetBytes(_String);
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(l_Bytes.Length));
            m_RangeQueue.EnqueueRange(l_Bytes);
        }

        public string ReadString()
        {
            // The prefix counts bytes rather than characters, so it goes straight to DequeueRange.
            int l_Length = ReadInt();
            return Encoding.Unicode.GetString(m_RangeQueue.DequeueRange(l_Length));
        }

        public string ReadUTF8String()
        {
            int l_Length = ReadInt();
            return Encoding.UTF8.GetString(m_RangeQueue.DequeueRange(l_Length));
        }

        public async Task<string> AsyncReadString()
        {
            int l_Length = await AsyncReadInt();
            // Waits for the whole body so DequeueRange does not throw on a partly received string.
            await AsyncLengthChecker(l_Length);
            return Encoding.Unicode.GetString(m_RangeQueue.DequeueRange(l_Length));
        }

        public async Task<string> AsyncReadUTF8String()
        {
            int l_Length = await AsyncReadInt();
            await AsyncLengthChecker(l_Length);
            return Encoding.UTF8.GetString(m_RangeQueue.DequeueRange(l_Length));
        }

        public void WriteContainer(IServerSerializable _Container)
        {
            _Container.WriteToContainer(this);
        }

        public void ReadContainer(IServerSerializable _Container)
        {
            // Consumes a 2-byte length before the object reads itself; this synchronous path
            // discards that length.
            ReadUShort();
            _Container.ReadContainer(this);
        }

        public async Task AsyncReadContainer(IServerSerializable _Container)
        {
            ushort l_Length = await AsyncReadUShort();
            // The length prefix lets this wait until the whole body is buffered before the object
            // reads it.
            await AsyncLengthChecker(l_Length);
            await _Container.AsyncReadContainer(this);
        }

        public void WriteDouble(double _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        /// <summary>
        /// Copies the raw element memory with no count prefix, so the reader must know the count.
        /// </summary>
        public void WriteArray<T>(T[] _Value) where T : unmanaged
        {
            m_RangeQueue.EnqueueRange<T>(_Value);
        }

        public double ReadDouble()
        {
            // A double takes 8 bytes, decoded in the same byte order the writer used.
            return BitConverter.ToDouble(m_RangeQueue.DequeueRange(8), 0);
        }

        public async Task<double> AsyncReadDouble()
        {
            await AsyncLengthChecker(8);
            return BitConverter.ToDouble(m_RangeQueue.DequeueRange(8), 0);
        }

        public void WriteShort(short _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public short ReadShort()
        {
            return BitConverter.ToInt16(m_RangeQueue.DequeueRange(2), 0);
        }

        public async Task<short> AsyncReadShort()
        {
            await AsyncLengthChecker(2);
            return BitConverter.ToInt16(m_RangeQueue.DequeueRange(2), 0);
        }

        public void WriteByte(byte _Value)
        {
            m_RangeQueue.Enqueue(_Value);
        }

        public byte ReadByte()
        {
            return m_RangeQueue.Dequeue();
        }

        /// <summary>
        /// Awaits one byte, then returns it widened to short.
        /// </summary>
        public async Task<short> AsyncReadByte()
        {
            await AsyncLengthChecker(1);
            return m_RangeQueue.Dequeue();
        }

        /// <summary>
        /// Appends the bytes one at a time with no length prefix.
        /// </summary>
        public void WriteByteArray(byte[] _Value)
        {
            for (int i = 0; i < _Value.Length; i++)
            {
                m_RangeQueue.Enqueue(_Value[i]);
            }
        }

        public void WriteUShort(ushort _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public ushort ReadUShort()
        {
            return BitConverter.ToUInt16(m_RangeQueue.DequeueRange(2), 0);
        }

        public async Task<ushort> AsyncReadUShort()
        {
            await AsyncLengthChecker(2);
            return BitConverter.ToUInt16(m_RangeQueue.DequeueRange(2), 0);
        }

        public void WriteInt(int _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(m_RangeQueue.DequeueRange(4), 0);
        }

        public async Task<int> AsyncReadInt()
        {
            await AsyncLengthChecker(4);
            return BitConverter.ToInt32(m_RangeQueue.DequeueRange(4), 0);
        }

        public async Task<uint> AsyncReadUInt()
        {
            await AsyncLengthChecker(4);
            return BitConverter.ToUInt32(m_RangeQueue.DequeueRange(4), 0);
        }

        public void WriteUInt(uint _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public uint ReadUInt()
        {
            return BitConverter.ToUInt32(m_RangeQueue.DequeueRange(4), 0);
        }

        public void WriteLong(long _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public long ReadLong()
        {
            return BitConverter.ToInt64(m_RangeQueue.DequeueRange(8), 0);
        }

        public async Task<long> AsyncReadLong()
        {
            await AsyncLengthChecker(8);
            return BitConverter.ToInt64(m_RangeQueue.DequeueRange(8), 0);
        }

        public void WriteULong(ulong _Value)
        {
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public ulong ReadULong()
        {
            return BitConverter.ToUInt64(m_RangeQueue.DequeueRange(8), 0);
        }

        public async Task<ulong> AsyncReadULong()
        {
            await AsyncLengthChecker(8);
            return BitConverter.ToUInt64(m_RangeQueue.DequeueRange(8), 0);
        }

        public void WriteBoolean(bool _Value)
        {
            // BitConverter encodes a bool as a single byte.
            m_RangeQueue.EnqueueRange(BitConverter.GetBytes(_Value));
        }

        public void WriteArray(IServerSerializable[] _Array)
        {
            // Writes a 2-byte element count before the elements; the cast keeps only the low 16
            // bits, so 70000 elements would write 4464.
            WriteUShort((ushort)_Array.Length);
            for (int i = 0; i < _Array.Length; i++)
            {
                _Array[i].WriteToContainer(this);
            }
        }

        /// <summary>
        /// Returns a copy of the unread bytes; reading it does not consume them.
        /// </summary>
        public byte[] Bytes => m_RangeQueue.ToArray();
    }
}
