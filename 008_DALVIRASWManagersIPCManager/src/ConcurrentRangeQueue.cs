/*
 * Stores bytes in one growable array guarded by a single lock. Writers append at write_position
 * and readers consume from read_position. When an append would overrun the array, it grows one
 * system page at a time. Once a read drains every byte, both positions return to zero, so the same
 * array is reused from the start. Reads take a single byte or a counted run, and ToArray returns
 * the unread span without consuming it.
 */
using System;
using System.Runtime.CompilerServices;

namespace DALVIRA.SWManagers.IPCManager
{
    // Класс реализует очередь, нацеленную на хранение байтов с аллокацией памяти блоками размером в страницу памяти.
    // Чтение данных из очереди возможно сразу диапазонами.
    class ConcurrentRangeQueue
    {
        /// <summary>
        /// Holds the current array length: each growth step adds one page here and then resizes to
        /// match, so it always equals m_Buffer.Length.
        /// </summary>
        private int size = Environment.SystemPageSize;
        /// <summary>
        /// Unread bytes lie in the range from read_position up to, but not including,
        /// write_position.
        /// </summary>
        private int write_position = 0;
        private int read_position = 0;

        private byte[] m_Buffer;
        private readonly object m_Lock = new object();
        
        public ConcurrentRangeQueue()
        {
            m_Buffer = new byte[size];
        }

        public void Enqueue(byte _Byte)
        {
            lock (m_Lock)
            {
                // The array is full, and one extra page is enough for the single byte.
                if (write_position == m_Buffer.Length)
                {
                    size += Environment.SystemPageSize;
                    Array.Resize(ref m_Buffer, size);
                }
                m_Buffer[write_position] = _Byte;
                write_position++;
            }
        }

        public void EnqueueRange(byte[] _Buffer)
        {
            lock (m_Lock)
            {
                // Grows page by page until the whole range fits. For example, with 4096-byte
                // pages, write_position 4000 and 200 incoming bytes, one step takes size to 8192.
                while (write_position + _Buffer.Length > size)
                {
                    size += Environment.SystemPageSize;
                    Array.Resize(ref m_Buffer, size);
                }
                Array.Copy(_Buffer, 0, m_Buffer, write_position, _Buffer.Length);
                write_position += _Buffer.Length;
            }
        }

        public unsafe void EnqueueRange<T>(T[] _Buffer) where T : unmanaged
        {
            lock (m_Lock)
            {
                // The byte count is the element count times the element size, e.g. 3 ints give 12
                // bytes, copied as raw memory in the machine's byte order.
                int l_ItemSize = _Buffer.Length * sizeof(T);
                while (write_position + l_ItemSize > size)
                {
                    size += Environment.SystemPageSize;
                    Array.Resize(ref m_Buffer, size);
                }
                Buffer.BlockCopy(_Buffer, 0, m_Buffer, write_position, l_ItemSize);
                write_position += l_ItemSize;
            }
        }

        /// <summary>
        /// Goes through a snapshot of the unread bytes, so this queue keeps its contents.
        /// </summary>
        public void CopyTo(ConcurrentRangeQueue queue)
        {
            queue.EnqueueRange(this.ToArray());
        }

        public byte Dequeue()
        {
            lock (m_Lock)
            {
                if (read_position == write_position)
                    throw new InvalidOperationException("Queue is empty.");
                byte result = m_Buffer[read_position];
                read_position++;
                // Resetting on drain lets later writes start at index 0 instead of growing the
                // array further.
                if (read_position == write_position)
                {
                    read_position = write_position = 0;
                }
                return result;
            }
        }

        public byte[] DequeueRange(int _Length)
        {
            lock (m_Lock)
            {
                // A length of zero is allowed and yields an empty array; a length beyond the
                // unread count throws before anything is consumed.
                if (_Length < 0 || _Length > write_position - read_position)
                    throw new ArgumentOutOfRangeException(nameof(_Length));
                byte[] result = new byte[_Length];
                Array.Copy(m_Buffer, read_position, result, 0, _Length);
                read_position += _Length;
                if (read_position == write_position)
                {
                    read_position = write_position = 0;
                }
                return result;
            }
        }

        public void Clear()
        {
            lock (m_Lock)
            {
                // Zeroes the contents but keeps the grown size.
                Array.Clear(m_Buffer, 0, m_Buffer.Length);
                read_position = write_position = 0;
            }
        }

        public int Count => write_position - read_position;

        public byte[] ToArray()
        {
            lock (m_Lock)
            {
                // The range slice allocates a new array, so later writes to the queue do not
                // change the returned copy.
                return m_Buffer[new Range(read_position, write_position)];
            }
        }
    }
}
