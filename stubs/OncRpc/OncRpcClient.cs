// Stand-in for the outside library org.acplt.oncrpc (an ONC/RPC library that no registry serves):
// the ONC/RPC messages (RFC 5531), TCP record marking and the client side, written from its callers.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace org.acplt.oncrpc
{
    public class OncRpcException : Exception
    {
        public const int RPC_SYSTEMERROR = 5;
        public const int RPC_BUFFERUNDERFLOW = 6;
        public const int RPC_FAILED = 7;
        public const int RPC_TIMEDOUT = 8;
        public const int RPC_PROGUNAVAIL = 9;

        public int Reason { get; }

        public OncRpcException(int reason, string message) : base(message) { Reason = reason; }
    }

    /// <summary>An unsigned or signed XDR int as a whole argument or result.</summary>
    public sealed class XdrInt : XdrAble
    {
        public int value;
        public XdrInt(int value = 0) { this.value = value; }
        public void xdrEncode(XdrEncodingStream xdr) => xdr.xdrEncodeInt(value);
        public void xdrDecode(XdrDecodingStream xdr) => value = xdr.xdrDecodeInt();
    }

    /// <summary>A portmapper mapping (program, version, protocol, port).</summary>
    public sealed class PortmapMapping : XdrAble
    {
        public int program, version, protocol, port;
        public void xdrEncode(XdrEncodingStream xdr)
        {
            xdr.xdrEncodeInt(program); xdr.xdrEncodeInt(version); xdr.xdrEncodeInt(protocol); xdr.xdrEncodeInt(port);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            program = xdr.xdrDecodeInt(); version = xdr.xdrDecodeInt(); protocol = xdr.xdrDecodeInt(); port = xdr.xdrDecodeInt();
        }
    }

    /// <summary>ONC/RPC version 2 messages and TCP record marking.</summary>
    public static class OncRpcMessage
    {
        public const int CALL = 0, REPLY = 1, RPC_VERSION = 2;
        public const int PMAP_PROGRAM = 100000, PMAP_VERSION = 2, PMAP_PORT = 111;
        public const int PMAP_SET = 1, PMAP_UNSET = 2, PMAP_GETPORT = 3, PMAP_DUMP = 4;
        public const int TCP = 6, UDP = 17;

        public static byte[] Call(int xid, int program, int version, int procedure, XdrAble args)
        {
            var xdr = new XdrEncodingStream();
            // Every call sends only AUTH_NONE. org.acplt.oncrpc's client can attach other
            // credentials, such as AUTH_UNIX, through setAuth, and this stub has nothing that does
            // that.
            foreach (int word in new[] { xid, CALL, RPC_VERSION, program, version, procedure, 0, 0, 0, 0 })
                xdr.xdrEncodeInt(word); // credential and verifier: AUTH_NONE, empty
            args.xdrEncode(xdr);
            return xdr.ToArray();
        }

        /// <summary>Reads one record (all its fragments); null when the peer closed the stream first.</summary>
        public static byte[] ReadRecord(Stream stream)
        {
            var record = new MemoryStream();
            byte[] header = new byte[4];
            bool last;
            do
            {
                if (!ReadFull(stream, header, 4)) return null;
                last = (header[0] & 0x80) != 0;
                int length = ((header[0] & 0x7F) << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                byte[] fragment = new byte[length];
                if (!ReadFull(stream, fragment, length)) return null;
                record.Write(fragment, 0, length);
            } while (!last);
            return record.ToArray();
        }

        /// <summary>Writes the data as one last fragment.</summary>
        public static void WriteRecord(Stream stream, byte[] data)
        {
            byte[] framed = new byte[data.Length + 4];
            int header = unchecked((int)0x80000000) | data.Length;
            framed[0] = (byte)(header >> 24); framed[1] = (byte)(header >> 16); framed[2] = (byte)(header >> 8); framed[3] = (byte)header;
            data.CopyTo(framed, 4);
            stream.Write(framed, 0, framed.Length);
        }

        private static bool ReadFull(Stream stream, byte[] buffer, int count)
        {
            for (int done = 0, n; done < count; done += n)
                if ((n = stream.Read(buffer, done, count - done)) == 0) return false;
            return true;
        }
    }

    /// <summary>
    /// Calls one program on one server over TCP or UDP (protocol 6 or 17). Port 0 asks the
    /// server's portmapper for the port.
    /// </summary>
    public class OncRpcClient
    {
        private readonly int m_program;
        private readonly int m_protocol;
        private readonly Socket m_socket;
        private readonly NetworkStream m_stream;
        private int m_xid = Environment.TickCount;

        /// <summary>How long a call waits for its reply, in milliseconds.</summary>
        public int Timeout { get; set; } = 30000;

        /// <summary>
        /// In org.acplt.oncrpc, OncRpcClient is abstract and its static newOncRpcClient hands back
        /// a TCP or UDP subclass. This stub's class is built directly instead and chooses a
        /// datagram or stream socket itself from the protocol. A port of 0 is first resolved by a
        /// UDP call to the host's portmapper, and that client is closed before the real socket
        /// opens.
        /// </summary>
        public OncRpcClient(IPAddress host, int program, int version, int port, int protocol)
        {
            m_program = program;
            m_protocol = protocol;
            if (port == 0)
            {
                var portmap = new OncRpcClient(host, OncRpcMessage.PMAP_PROGRAM, OncRpcMessage.PMAP_VERSION, OncRpcMessage.PMAP_PORT, OncRpcMessage.UDP);
                var result = new XdrInt();
                try { portmap.call(OncRpcMessage.PMAP_GETPORT, OncRpcMessage.PMAP_VERSION, new PortmapMapping { program = program, version = version, protocol = protocol }, result); }
                finally { portmap.close(); }
                if (result.value == 0)
                    throw new OncRpcException(OncRpcException.RPC_PROGUNAVAIL, $"Program {program} version {version} is not registered at {host}");
                port = result.value;
            }
            try
            {
                m_socket = protocol == OncRpcMessage.UDP
                    ? new Socket(host.AddressFamily, SocketType.Dgram, ProtocolType.Udp)
                    : new Socket(host.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                m_socket.Connect(new IPEndPoint(host, port));
            }
            catch (SocketException e)
            {
                throw new OncRpcException(OncRpcException.RPC_FAILED, e.Message);
            }
            if (protocol != OncRpcMessage.UDP) m_stream = new NetworkStream(m_socket);
        }

        /// <summary>Calls the procedure and decodes its result; a denied or failed call throws.</summary>
        public void call(int procedure, int version, XdrAble args, XdrAble result)
        {
            int xid = ++m_xid;
            byte[] request = OncRpcMessage.Call(xid, m_program, version, procedure, args);
            try
            {
                XdrDecodingStream reply;
                if (m_stream != null)
                {
                    m_socket.ReceiveTimeout = Timeout;
                    OncRpcMessage.WriteRecord(m_stream, request);
                    do
                    {
                        byte[] record = OncRpcMessage.ReadRecord(m_stream)
                            ?? throw new OncRpcException(OncRpcException.RPC_FAILED, "Connection closed by the server");
                        reply = new XdrDecodingStream(record);
                    } while (reply.xdrDecodeInt() != xid);
                }
                else
                {
                    reply = ReceiveDatagram(request, xid);
                }
                ReadReply(reply);
                result.xdrDecode(reply);
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                throw new OncRpcException(OncRpcException.RPC_TIMEDOUT, e.Message);
            }
        }

        /// <summary>Sends the datagram again each second until the reply with this xid arrives.</summary>
        private XdrDecodingStream ReceiveDatagram(byte[] request, int xid)
        {
            byte[] buffer = new byte[65536];
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
            m_socket.ReceiveTimeout = Math.Min(Timeout, 1000);
            while (true)
            {
                m_socket.Send(request);
                try
                {
                    int length = m_socket.Receive(buffer);
                    var reply = new XdrDecodingStream(buffer[..length]);
                    if (reply.xdrDecodeInt() == xid) return reply;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut && DateTime.UtcNow < deadline) { }
            }
        }

        private static void ReadReply(XdrDecodingStream reply)
        {
            if (reply.xdrDecodeInt() != OncRpcMessage.REPLY)
                throw new OncRpcException(OncRpcException.RPC_FAILED, "Not a reply");
            if (reply.xdrDecodeInt() != 0)
            {
                int reject = reply.xdrDecodeInt();
                throw new OncRpcException(OncRpcException.RPC_FAILED, reject == 0 ? "RPC version mismatch" : "Authentication error");
            }
            reply.xdrDecodeInt();            // verifier flavour
            reply.xdrDecodeDynamicOpaque();  // verifier body
            int status = reply.xdrDecodeInt();
            switch (status)
            {
                case 0: return;
                case 1: throw new OncRpcException(OncRpcException.RPC_PROGUNAVAIL, "Program unavailable");
                case 2: throw new OncRpcException(OncRpcException.RPC_FAILED, $"Program version mismatch ({reply.xdrDecodeInt()}..{reply.xdrDecodeInt()})");
                case 3: throw new OncRpcException(OncRpcException.RPC_FAILED, "Procedure unavailable");
                case 4: throw new OncRpcException(OncRpcException.RPC_FAILED, "Garbage arguments");
                default: throw new OncRpcException(OncRpcException.RPC_SYSTEMERROR, "System error at the server");
            }
        }

        public void close()
        {
            m_stream?.Dispose();
            m_socket?.Dispose();
        }
    }

    /// <summary>Base of generated clients: holds the client that makes the calls.</summary>
    public abstract class OncRpcClientStub
    {
        protected OncRpcClient client;

        protected OncRpcClientStub(IPAddress host, int program, int version, int port, int protocol)
        {
            client = new OncRpcClient(host, program, version, port, protocol);
        }

        protected OncRpcClientStub(OncRpcClient client)
        {
            this.client = client;
        }

        public void close() => client.close();
    }
}
