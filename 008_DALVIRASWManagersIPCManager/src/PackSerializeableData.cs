/*
 * Holds an opaque packet body as a byte array plus a count of valid bytes, and moves it to and
 * from a PackDataContainer without interpreting it. Writing appends the first position bytes.
 * Reading copies every unread byte of the container without consuming them. The async methods run
 * the sync ones and complete at once.
 */
using System;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.IPCManager
{
    public class PackSerializeableData : IServerSerializable
    {
        /// <summary>
        /// Number of valid leading bytes in m_Data; WriteToContainer sends only these.
        /// </summary>
        private int position = 0;
        private byte[] m_Data = new byte[0];

        public async Task AsyncReadContainer(PackDataContainer _Container)
        {
            ReadContainer(_Container);
            await Task.CompletedTask;
        }

        public async Task AsyncWriteToContainer(PackDataContainer _Container)
        {
            WriteToContainer(_Container);
            await Task.CompletedTask;
        }

        public void ReadContainer(PackDataContainer _Container)
        {
            // The array is replaced only when too small, so a larger earlier array keeps its
            // length and position marks the valid part.
            if (m_Data.Length < _Container.Bytes.Length)
                m_Data = new byte[_Container.Bytes.Length];
            _Container.Bytes.CopyTo(m_Data, 0);
            position = _Container.Bytes.Length;
        }

        public void WriteToContainer(PackDataContainer _Container)
        {
            Span<byte> sequence = new Span<byte>(m_Data, 0, position);
            _Container.AddBytes(sequence.ToArray());
        }

        public PackSerializeableData()
        {
            m_Data = new byte[0];
            position = 0;
        }

        public PackSerializeableData(byte[] _Data)
        {
            m_Data        = _Data;
            position = m_Data.Length;
        }
    }
}
