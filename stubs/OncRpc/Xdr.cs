// Stand-in for the outside library org.acplt.oncrpc (an ONC/RPC library that no registry serves):
// XDR encoding and decoding (RFC 4506) of the values the VXI-11 types carry, written from its callers.
using System;
using System.IO;
using System.Text;

namespace org.acplt.oncrpc
{
    /// <summary>A value that writes itself to and reads itself from XDR.</summary>
    public interface XdrAble
    {
        void xdrEncode(XdrEncodingStream xdr);
        void xdrDecode(XdrDecodingStream xdr);
    }

    /// <summary>The empty argument or result.</summary>
    public sealed class XdrVoid : XdrAble
    {
        public static readonly XdrVoid XDR_VOID = new XdrVoid();
        public void xdrEncode(XdrEncodingStream xdr) { }
        public void xdrDecode(XdrDecodingStream xdr) { }
    }

    /// <summary>Big-endian 4-byte units; opaque data and strings are padded to a multiple of 4.</summary>
    public sealed class XdrEncodingStream
    {
        private readonly MemoryStream m_buffer = new MemoryStream();

        public byte[] ToArray() => m_buffer.ToArray();

        public void xdrEncodeInt(int value)
        {
            m_buffer.WriteByte((byte)(value >> 24));
            m_buffer.WriteByte((byte)(value >> 16));
            m_buffer.WriteByte((byte)(value >> 8));
            m_buffer.WriteByte((byte)value);
        }

        public void xdrEncodeBoolean(bool value) => xdrEncodeInt(value ? 1 : 0);

        public void xdrEncodeOpaque(byte[] value)
        {
            m_buffer.Write(value, 0, value.Length);
            for (int i = value.Length; i % 4 != 0; i++) m_buffer.WriteByte(0);
        }

        public void xdrEncodeDynamicOpaque(byte[] value)
        {
            value ??= Array.Empty<byte>();
            xdrEncodeInt(value.Length);
            xdrEncodeOpaque(value);
        }

        public void xdrEncodeString(string value) => xdrEncodeDynamicOpaque(Encoding.ASCII.GetBytes(value ?? ""));
    }

    public sealed class XdrDecodingStream
    {
        private readonly byte[] m_data;
        private int m_position;

        public XdrDecodingStream(byte[] data, int offset = 0)
        {
            m_data = data;
            m_position = offset;
        }

        private void Need(int count)
        {
            if (count < 0 || m_position + count > m_data.Length)
                throw new OncRpcException(OncRpcException.RPC_BUFFERUNDERFLOW, "XDR data ends too early");
        }

        public int xdrDecodeInt()
        {
            Need(4);
            int value = (m_data[m_position] << 24) | (m_data[m_position + 1] << 16) | (m_data[m_position + 2] << 8) | m_data[m_position + 3];
            m_position += 4;
            return value;
        }

        public bool xdrDecodeBoolean() => xdrDecodeInt() != 0;

        public byte[] xdrDecodeOpaque(int length)
        {
            Need(length + (4 - length % 4) % 4);
            byte[] value = new byte[length];
            Array.Copy(m_data, m_position, value, 0, length);
            m_position += length + (4 - length % 4) % 4;
            return value;
        }

        public byte[] xdrDecodeDynamicOpaque() => xdrDecodeOpaque(xdrDecodeInt());

        public string xdrDecodeString() => Encoding.ASCII.GetString(xdrDecodeDynamicOpaque());
    }
}
