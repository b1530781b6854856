// The VXI-11 data types (the generated part of Vxi11package): each encodes and decodes itself in
// XDR in the field order of the VXI-11 protocol's RPC definition.
using System;
using org.acplt.oncrpc;

namespace DALVIRA.SoftwareManager.Vxi11package
{
    /// <summary>
    /// Arguments of create_link. lock_timeout is a uint sent through an int cast, which keeps all
    /// 32 bits: 4294967295 goes out as -1, and the decode's uint cast turns it back into
    /// 4294967295.
    /// </summary>
    public class Create_LinkParms : XdrAble
    {
        public int clientId;
        public bool lockDevice;
        public uint lock_timeout;
        public string device;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // The encode and decode statements must list the fields in the same order, or every
            // later field is misread.
            xdr.xdrEncodeInt(clientId); xdr.xdrEncodeBoolean(lockDevice); xdr.xdrEncodeInt((int)lock_timeout); xdr.xdrEncodeString(device);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            clientId = xdr.xdrDecodeInt(); lockDevice = xdr.xdrDecodeBoolean(); lock_timeout = (uint)xdr.xdrDecodeInt(); device = xdr.xdrDecodeString();
        }
    }
}

namespace VelleVo.FPGADevice.Vxi11package
{
    /// <summary>Protocol numbers of the interrupt channel's transport (Device_AddrFamily on the wire: TCP 0, UDP 1).</summary>
    public enum IPProtocol { TCP = 6, UDP = 17 }

    /// <summary>
    /// Link identifier returned by create_link and passed back in later calls. It wraps the int in
    /// an XdrAble so the parms classes can encode it with lid.xdrEncode like any other field.
    /// </summary>
    public class Device_Link : XdrAble
    {
        public int value;
        /// <summary>
        /// The parameterless constructor lets a receiver create an empty link and fill it by
        /// decoding, as the abort dispatch does.
        /// </summary>
        public Device_Link() { }
        public Device_Link(int value) { this.value = value; }
        public void xdrEncode(XdrEncodingStream xdr) => xdr.xdrEncodeInt(value);
        public void xdrDecode(XdrDecodingStream xdr) => value = xdr.xdrDecodeInt();
    }

    /// <summary>
    /// Flags word of a call, sent as one XDR int; its bits are not interpreted here.
    /// </summary>
    public class Device_Flags : XdrAble
    {
        public int value;
        public Device_Flags() { }
        public Device_Flags(int value) { this.value = value; }
        public void xdrEncode(XdrEncodingStream xdr) => xdr.xdrEncodeInt(value);
        public void xdrDecode(XdrDecodingStream xdr) => value = xdr.xdrDecodeInt();
    }

    /// <summary>
    /// Error codes are int constants rather than an enum, so value keeps any number a peer sends,
    /// listed or not; NoError (0) means success.
    /// </summary>
    public class Device_ErrorCode : XdrAble
    {
        public const int NoError = 0;
        public const int SyntaxError = 1;
        public const int DeviceNotAccessible = 3;
        public const int InvalidLinkIdentifier = 4;
        public const int ParameterError = 5;
        public const int ChannelNotEstablished = 6;
        public const int OperationNotSupported = 8;
        public const int OutOfResources = 9;
        public const int DeviceLockedByAnotherLink = 11;
        public const int NoLockHeldByThisLink = 12;
        public const int IOTimeout = 15;
        public const int IOError = 17;
        public const int Abort = 23;
        public const int ChannelAlreadyEstablished = 29;

        public int value;
        public Device_ErrorCode() { }
        public Device_ErrorCode(int value) { this.value = value; }
        public void xdrEncode(XdrEncodingStream xdr) => xdr.xdrEncodeInt(value);
        public void xdrDecode(XdrDecodingStream xdr) => value = xdr.xdrDecodeInt();
    }

    /// <summary>
    /// Reply of calls that return only an error. Its bytes on the wire are the same single int that
    /// a bare Device_ErrorCode gives.
    /// </summary>
    public class Device_Error : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public void xdrEncode(XdrEncodingStream xdr) => error.xdrEncode(xdr);
        public void xdrDecode(XdrDecodingStream xdr) => error.xdrDecode(xdr);
    }

    /// <summary>
    /// Reply of create_link: error, link id, abort channel port and the largest write the device
    /// takes.
    /// </summary>
    public class Create_LinkResp : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public Device_Link lid = new Device_Link();
        public short abortPort;
        public uint maxRecvSize;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // abortPort is widened through ushort, so a short holding -1 goes out as 65535.
            // Decoding truncates the int back to short, giving -1 again.
            error.xdrEncode(xdr); lid.xdrEncode(xdr); xdr.xdrEncodeInt((ushort)abortPort); xdr.xdrEncodeInt((int)maxRecvSize);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            error.xdrDecode(xdr); lid.xdrDecode(xdr); abortPort = (short)xdr.xdrDecodeInt(); maxRecvSize = (uint)xdr.xdrDecodeInt();
        }
    }

    /// <summary>
    /// Arguments of device_write; data is the payload to send.
    /// </summary>
    public class Device_WriteParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public int io_timeout;
        public uint lock_timeout;
        public Device_Flags flags = new Device_Flags();
        public byte[] data;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // data goes as an XDR variable-length opaque: a 4-byte length, then the bytes padded
            // to a multiple of 4, so 5 bytes take 4 + 8 = 12 bytes on the wire.
            lid.xdrEncode(xdr); xdr.xdrEncodeInt(io_timeout); xdr.xdrEncodeInt((int)lock_timeout); flags.xdrEncode(xdr); xdr.xdrEncodeDynamicOpaque(data);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            lid.xdrDecode(xdr); io_timeout = xdr.xdrDecodeInt(); lock_timeout = (uint)xdr.xdrDecodeInt(); flags.xdrDecode(xdr); data = xdr.xdrDecodeDynamicOpaque();
        }
    }

    /// <summary>
    /// size is the count the device reports for the write; it follows the error code on the wire.
    /// </summary>
    public class Device_WriteResp : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public int size;
        public void xdrEncode(XdrEncodingStream xdr) { error.xdrEncode(xdr); xdr.xdrEncodeInt(size); }
        public void xdrDecode(XdrDecodingStream xdr) { error.xdrDecode(xdr); size = xdr.xdrDecodeInt(); }
    }

    /// <summary>
    /// Arguments of device_read: link, requested size, both timeouts, flags and a termination
    /// character.
    /// </summary>
    public class Device_ReadParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public uint requestSize;
        public int io_timeout;
        public uint lock_timeout;
        public Device_Flags flags = new Device_Flags();
        public byte termChar;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // termChar travels as a full XDR int, and decoding keeps only its low byte.
            lid.xdrEncode(xdr); xdr.xdrEncodeInt((int)requestSize); xdr.xdrEncodeInt(io_timeout); xdr.xdrEncodeInt((int)lock_timeout); flags.xdrEncode(xdr); xdr.xdrEncodeInt(termChar);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            lid.xdrDecode(xdr); requestSize = (uint)xdr.xdrDecodeInt(); io_timeout = xdr.xdrDecodeInt(); lock_timeout = (uint)xdr.xdrDecodeInt(); flags.xdrDecode(xdr); termChar = (byte)xdr.xdrDecodeInt();
        }
    }

    /// <summary>
    /// Reply of device_read: error code, reason as an uninterpreted int, then the bytes read as an
    /// opaque.
    /// </summary>
    public class Device_ReadResp : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public int reason;
        public byte[] data;
        public void xdrEncode(XdrEncodingStream xdr) { error.xdrEncode(xdr); xdr.xdrEncodeInt(reason); xdr.xdrEncodeDynamicOpaque(data); }
        public void xdrDecode(XdrDecodingStream xdr) { error.xdrDecode(xdr); reason = xdr.xdrDecodeInt(); data = xdr.xdrDecodeDynamicOpaque(); }
    }

    /// <summary>
    /// stb is the status byte; it is widened to an XDR int on encode and cut back to a byte on
    /// decode.
    /// </summary>
    public class Device_ReadStbResp : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public byte stb;
        public void xdrEncode(XdrEncodingStream xdr) { error.xdrEncode(xdr); xdr.xdrEncodeInt(stb); }
        public void xdrDecode(XdrDecodingStream xdr) { error.xdrDecode(xdr); stb = (byte)xdr.xdrDecodeInt(); }
    }

    /// <summary>
    /// Arguments of calls that carry only link, flags and the two timeouts.
    /// </summary>
    public class Device_GenericParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public Device_Flags flags = new Device_Flags();
        public uint lock_timeout;
        public int io_timeout;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // Here lock_timeout comes before io_timeout, the reverse of the read and write parms,
            // so each type's order must be kept as written.
            lid.xdrEncode(xdr); flags.xdrEncode(xdr); xdr.xdrEncodeInt((int)lock_timeout); xdr.xdrEncodeInt(io_timeout);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            lid.xdrDecode(xdr); flags.xdrDecode(xdr); lock_timeout = (uint)xdr.xdrDecodeInt(); io_timeout = xdr.xdrDecodeInt();
        }
    }

    /// <summary>
    /// Arguments of device_lock: link, flags and how long to wait for the lock, with no io_timeout.
    /// </summary>
    public class Device_LockParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public Device_Flags flags = new Device_Flags();
        public uint lock_timeout;

        public void xdrEncode(XdrEncodingStream xdr) { lid.xdrEncode(xdr); flags.xdrEncode(xdr); xdr.xdrEncodeInt((int)lock_timeout); }
        public void xdrDecode(XdrDecodingStream xdr) { lid.xdrDecode(xdr); flags.xdrDecode(xdr); lock_timeout = (uint)xdr.xdrDecodeInt(); }
    }

    /// <summary>
    /// Arguments that switch service requests on or off for a link, with a caller-supplied opaque
    /// handle.
    /// </summary>
    public class Device_EnableSrqParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public bool enable;
        public byte[] handle;

        public void xdrEncode(XdrEncodingStream xdr) { lid.xdrEncode(xdr); xdr.xdrEncodeBoolean(enable); xdr.xdrEncodeDynamicOpaque(handle); }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            lid.xdrDecode(xdr); enable = xdr.xdrDecodeBoolean(); handle = xdr.xdrDecodeDynamicOpaque();
            // Decoding rejects a handle over 40 bytes with an OncRpcException, thrown only after
            // the whole handle has been read from the stream.
            if (handle.Length > 40) throw new OncRpcException(OncRpcException.RPC_BUFFERUNDERFLOW, "handle<40> is longer than 40 bytes");
        }
    }

    /// <summary>
    /// Arguments of device_docmd.
    /// </summary>
    public class Device_DocmdParms : XdrAble
    {
        public Device_Link lid = new Device_Link();
        public Device_Flags flags = new Device_Flags();
        public int io_timeout;
        public uint lock_timeout;
        public int cmd;
        public bool network_order;
        public int datasize;
        public byte[] data_in;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            // The order is link, flags, io_timeout, lock_timeout, then cmd, network_order,
            // datasize and data_in. datasize is sent as stored and is not derived from
            // data_in.Length.
            lid.xdrEncode(xdr); flags.xdrEncode(xdr); xdr.xdrEncodeInt(io_timeout); xdr.xdrEncodeInt((int)lock_timeout);
            xdr.xdrEncodeInt(cmd); xdr.xdrEncodeBoolean(network_order); xdr.xdrEncodeInt(datasize); xdr.xdrEncodeDynamicOpaque(data_in);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            lid.xdrDecode(xdr); flags.xdrDecode(xdr); io_timeout = xdr.xdrDecodeInt(); lock_timeout = (uint)xdr.xdrDecodeInt();
            cmd = xdr.xdrDecodeInt(); network_order = xdr.xdrDecodeBoolean(); datasize = xdr.xdrDecodeInt(); data_in = xdr.xdrDecodeDynamicOpaque();
        }
    }

    /// <summary>
    /// Reply of device_docmd: the error code, then the command's output bytes as an opaque.
    /// </summary>
    public class Device_DocmdResp : XdrAble
    {
        public Device_ErrorCode error = new Device_ErrorCode();
        public byte[] data_out;
        public void xdrEncode(XdrEncodingStream xdr) { error.xdrEncode(xdr); xdr.xdrEncodeDynamicOpaque(data_out); }
        public void xdrDecode(XdrDecodingStream xdr) { error.xdrDecode(xdr); data_out = xdr.xdrDecodeDynamicOpaque(); }
    }

    /// <summary>
    /// Where the device calls back to for the interrupt channel: host address, port, program
    /// number, program version and transport family, all sent as XDR ints.
    /// </summary>
    public class Device_RemoteFunc : XdrAble
    {
        public int hostAddr;
        public int hostPort;
        public int progNum;
        public int progVers;
        /// <summary>Device_AddrFamily: 0 TCP, 1 UDP.</summary>
        public int progFamily;

        public void xdrEncode(XdrEncodingStream xdr)
        {
            xdr.xdrEncodeInt(hostAddr); xdr.xdrEncodeInt(hostPort); xdr.xdrEncodeInt(progNum); xdr.xdrEncodeInt(progVers); xdr.xdrEncodeInt(progFamily);
        }
        public void xdrDecode(XdrDecodingStream xdr)
        {
            hostAddr = xdr.xdrDecodeInt(); hostPort = xdr.xdrDecodeInt(); progNum = xdr.xdrDecodeInt(); progVers = xdr.xdrDecodeInt(); progFamily = xdr.xdrDecodeInt();
        }
    }

    /// <summary>
    /// Argument of a service request: the opaque handle, sent with its length prefix.
    /// </summary>
    public class Device_SrqParms : XdrAble
    {
        public byte[] handle;
        public void xdrEncode(XdrEncodingStream xdr) => xdr.xdrEncodeDynamicOpaque(handle);
        public void xdrDecode(XdrDecodingStream xdr) => handle = xdr.xdrDecodeDynamicOpaque();
    }

    /// <summary>
    /// Server stub of the abort channel, program DEVICE_ASYNC (395184) version 1, on UDP and TCP.
    /// Transports are bound at construction; the caller registers and runs it.
    /// </summary>
    public abstract class vxi11_DEVICE_ASYNC_ServerStub : org.acplt.oncrpc.server.OncRpcServerStub, org.acplt.oncrpc.server.OncRpcDispatchable
    {
        /// <summary>
        /// Both transports share one registration info and bind to the same address and port, each
        /// with a 32768-byte buffer.
        /// </summary>
        public vxi11_DEVICE_ASYNC_ServerStub(System.Net.IPAddress bindAddr, int port)
        {
            info = new[] { new org.acplt.oncrpc.server.OncRpcServerTransportRegistrationInfo(395184, 1) };
            transports = new org.acplt.oncrpc.server.OncRpcServerTransport[] {
                new org.acplt.oncrpc.server.OncRpcUdpServerTransport(this, bindAddr, port, info, 32768),
                new org.acplt.oncrpc.server.OncRpcTcpServerTransport(this, bindAddr, port, info, 32768)
            };
        }

        public void dispatchOncRpcCall(org.acplt.oncrpc.server.OncRpcCallInformation call, int program, int version, int procedure)
        {
            // The checks run in order: wrong program, then wrong version (failProgramMismatch
            // reports 1 to 1 as the supported range), then procedure. Procedure 0 is the RPC null
            // call answered with void, 1 is device_abort, and any other is refused.
            if (program != 395184) call.failProgramUnavailable();
            else if (version != 1) call.failProgramMismatch(1, 1);
            else if (procedure == 0) { call.retrieveCall(XdrVoid.XDR_VOID); call.reply(XdrVoid.XDR_VOID); }
            else if (procedure == 1)
            {
                // The argument is decoded into a fresh link before replying; the subclass result
                // is then sent as the reply.
                var link = new Device_Link();
                call.retrieveCall(link);
                call.reply(Device_abort_1(link));
            }
            else call.failProcedureUnavailable();
        }

        /// <summary>
        /// A subclass implements this; it receives the decoded link, and the Device_Error it
        /// returns is encoded as the reply.
        /// </summary>
        public abstract Device_Error Device_abort_1(Device_Link arg);
    }
}
