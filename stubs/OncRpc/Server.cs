// Stand-in for the outside library org.acplt.oncrpc (an ONC/RPC library that no registry serves):
// the server side — TCP (record marking) and UDP transports that decode each call, hand it to the
// dispatcher and send its reply, and registration with the portmapper — written from its callers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace org.acplt.oncrpc.server
{
    public interface OncRpcDispatchable
    {
        void dispatchOncRpcCall(OncRpcCallInformation call, int program, int version, int procedure);
    }

    public class OncRpcServerTransportRegistrationInfo
    {
        public readonly int program, version;
        public OncRpcServerTransportRegistrationInfo(int program, int version)
        {
            this.program = program;
            this.version = version;
        }
    }

    /// <summary>One call: its peer, its encoded arguments and, once answered, its reply.</summary>
    public class OncRpcCallInformation
    {
        public IPAddress peerAddress;
        public int peerPort;
        public SocketType socketType;

        private readonly int m_xid;
        private readonly XdrDecodingStream m_args;
        internal byte[] replyData;
        internal bool argumentsRetrieved;

        internal OncRpcCallInformation(int xid, XdrDecodingStream args, IPEndPoint peer, SocketType socketType)
        {
            m_xid = xid;
            m_args = args;
            peerAddress = peer.Address.IsIPv4MappedToIPv6 ? peer.Address.MapToIPv4() : peer.Address;
            peerPort = peer.Port;
            this.socketType = socketType;
        }

        public void retrieveCall(XdrAble call)
        {
            call.xdrDecode(m_args);
            argumentsRetrieved = true;
        }

        public void reply(XdrAble result) => Accepted(0, result.xdrEncode);
        public void failProgramUnavailable() => Accepted(1, null);
        public void failProgramMismatch(int lowVersion, int highVersion) =>
            Accepted(2, xdr => { xdr.xdrEncodeInt(lowVersion); xdr.xdrEncodeInt(highVersion); });
        public void failProcedureUnavailable() => Accepted(3, null);
        internal void failGarbageArguments() => Accepted(4, null);
        internal void failSystemError() => Accepted(5, null);

        internal void failRpcVersion()
        {
            var xdr = new XdrEncodingStream();
            foreach (int word in new[] { m_xid, OncRpcMessage.REPLY, 1 /* denied */, 0 /* RPC_MISMATCH */, 2, 2 })
                xdr.xdrEncodeInt(word);
            replyData = xdr.ToArray();
        }

        private void Accepted(int status, Action<XdrEncodingStream> body)
        {
            var xdr = new XdrEncodingStream();
            foreach (int word in new[] { m_xid, OncRpcMessage.REPLY, 0 /* accepted */, 0, 0 /* verifier AUTH_NONE */, status })
                xdr.xdrEncodeInt(word);
            body?.Invoke(xdr);
            replyData = xdr.ToArray();
        }
    }

    public abstract class OncRpcServerTransport
    {
        protected readonly OncRpcDispatchable dispatcher;
        public readonly OncRpcServerTransportRegistrationInfo[] info;
        protected volatile bool closed;

        /// <summary>Port bound (the ephemeral one when 0 was asked for).</summary>
        public int port { get; protected set; }
        public abstract int protocol { get; }

        protected OncRpcServerTransport(OncRpcDispatchable dispatcher, OncRpcServerTransportRegistrationInfo[] info)
        {
            this.dispatcher = dispatcher;
            this.info = info;
        }

        /// <summary>
        /// A null address binds the address in the environment variable ONCRPC_BIND_ADDRESS
        /// (0.0.0.0 serves every interface), or else only this machine's 127.0.0.1.
        /// </summary>
        public static IPAddress BindAddress(IPAddress bindAddr) =>
            bindAddr ?? (IPAddress.TryParse(Environment.GetEnvironmentVariable("ONCRPC_BIND_ADDRESS"), out var address) ? address : IPAddress.Loopback);

        /// <summary>Serves calls until close; returns then.</summary>
        public abstract void listen();
        public abstract void close();

        /// <summary>Decodes one call message, dispatches it and returns the reply (null: none is sent).</summary>
        protected byte[] Process(byte[] message, IPEndPoint peer, SocketType socketType)
        {
            var xdr = new XdrDecodingStream(message);
            OncRpcCallInformation call;
            int program, version, procedure;
            try
            {
                int xid = xdr.xdrDecodeInt();
                if (xdr.xdrDecodeInt() != OncRpcMessage.CALL) return null;
                int rpcVersion = xdr.xdrDecodeInt();
                program = xdr.xdrDecodeInt();
                version = xdr.xdrDecodeInt();
                procedure = xdr.xdrDecodeInt();
                for (int i = 0; i < 2; i++) // credential, verifier: any flavour, body skipped
                {
                    xdr.xdrDecodeInt();
                    xdr.xdrDecodeDynamicOpaque();
                }
                call = new OncRpcCallInformation(xid, xdr, peer, socketType);
                if (rpcVersion != OncRpcMessage.RPC_VERSION)
                {
                    call.failRpcVersion();
                    return call.replyData;
                }
            }
            catch (OncRpcException)
            {
                return null;
            }
            try
            {
                dispatcher.dispatchOncRpcCall(call, program, version, procedure);
            }
            catch (Exception)
            {
                if (call.argumentsRetrieved) call.failSystemError();
                else call.failGarbageArguments();
            }
            return call.replyData;
        }
    }

    public class OncRpcUdpServerTransport : OncRpcServerTransport
    {
        private readonly UdpClient m_socket;

        public override int protocol => OncRpcMessage.UDP;

        public OncRpcUdpServerTransport(OncRpcDispatchable dispatcher, IPAddress bindAddr, int port,
            OncRpcServerTransportRegistrationInfo[] info, int bufferSize) : base(dispatcher, info)
        {
            m_socket = new UdpClient(new IPEndPoint(BindAddress(bindAddr), port));
            m_socket.Client.ReceiveBufferSize = Math.Max(bufferSize, m_socket.Client.ReceiveBufferSize);
            this.port = ((IPEndPoint)m_socket.Client.LocalEndPoint).Port;
        }

        public override void listen()
        {
            while (!closed)
            {
                IPEndPoint peer = null;
                byte[] message;
                try { message = m_socket.Receive(ref peer); }
                catch (SocketException) { continue; } // ICMP errors of earlier replies, or closed
                catch (ObjectDisposedException) { return; }
                byte[] reply = Process(message, peer, SocketType.Dgram);
                if (reply != null)
                    try { m_socket.Send(reply, reply.Length, peer); } catch (SocketException) { }
            }
        }

        public override void close()
        {
            closed = true;
            m_socket.Close();
        }
    }

    public class OncRpcTcpServerTransport : OncRpcServerTransport
    {
        private readonly TcpListener m_listener;
        private readonly List<Socket> m_connections = new List<Socket>();

        public override int protocol => OncRpcMessage.TCP;

        public OncRpcTcpServerTransport(OncRpcDispatchable dispatcher, IPAddress bindAddr, int port,
            OncRpcServerTransportRegistrationInfo[] info, int bufferSize) : base(dispatcher, info)
        {
            // A null bindAddr resolves as for the UDP transport: loopback or ONCRPC_BIND_ADDRESS
            // in this stub, every interface in the library.
            m_listener = new TcpListener(BindAddress(bindAddr), port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            this.port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        /// <summary>Each connection is served on its own thread, its calls one after another.</summary>
        public override void listen()
        {
            while (!closed)
            {
                Socket connection;
                try { connection = m_listener.AcceptSocket(); }
                catch (Exception) when (closed) { return; }
                catch (SocketException) { continue; }
                lock (m_connections) m_connections.Add(connection);
                new Thread(() => Serve(connection)) { IsBackground = true, Name = "ONC/RPC TCP connection" }.Start();
            }
        }

        private void Serve(Socket connection)
        {
            var peer = (IPEndPoint)connection.RemoteEndPoint;
            try
            {
                using var stream = new NetworkStream(connection, true);
                byte[] message;
                while (!closed && (message = OncRpcMessage.ReadRecord(stream)) != null)
                {
                    byte[] reply = Process(message, peer, SocketType.Stream);
                    if (reply != null) OncRpcMessage.WriteRecord(stream, reply);
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is SocketException || e is ObjectDisposedException) { }
            finally
            {
                lock (m_connections) m_connections.Remove(connection);
                connection.Close();
            }
        }

        public override void close()
        {
            closed = true;
            m_listener.Stop();
            lock (m_connections)
                foreach (Socket connection in m_connections) connection.Close();
        }
    }

    /// <summary>
    /// Base of a server: the generated stub fills info and transports; register() enters each
    /// transport's port with the portmapper on this machine, run() serves until
    /// stopRpcProcessing().
    /// </summary>
    public abstract class OncRpcServerStub
    {
        public OncRpcServerTransportRegistrationInfo[] info;
        public OncRpcServerTransport[] transports;

        public void register()
        {
            foreach (var entry in info)
                Portmap(OncRpcMessage.PMAP_UNSET, entry, 0, 0);
            foreach (var transport in transports)
                foreach (var entry in transport.info)
                    if (Portmap(OncRpcMessage.PMAP_SET, entry, transport.protocol, transport.port) == 0)
                        throw new OncRpcException(OncRpcException.RPC_FAILED, $"The portmapper refused program {entry.program} version {entry.version}");
        }

        public void run()
        {
            var threads = new List<Thread>();
            foreach (var transport in transports)
            {
                var thread = new Thread(transport.listen) { IsBackground = true, Name = "ONC/RPC " + (transport.protocol == OncRpcMessage.UDP ? "UDP" : "TCP") };
                thread.Start();
                threads.Add(thread);
            }
            threads.ForEach(thread => thread.Join());
        }

        public void stopRpcProcessing()
        {
            if (transports == null) return;
            foreach (var transport in transports)
                transport.close();
            try
            {
                foreach (var entry in info)
                    Portmap(OncRpcMessage.PMAP_UNSET, entry, 0, 0);
            }
            catch (OncRpcException) { } // no portmapper left
        }

        private static int Portmap(int procedure, OncRpcServerTransportRegistrationInfo entry, int protocol, int port)
        {
            var client = new OncRpcClient(IPAddress.Loopback, OncRpcMessage.PMAP_PROGRAM, OncRpcMessage.PMAP_VERSION, OncRpcMessage.PMAP_PORT, OncRpcMessage.UDP) { Timeout = 3000 };
            try
            {
                var result = new XdrInt();
                client.call(procedure, OncRpcMessage.PMAP_VERSION, new PortmapMapping { program = entry.program, version = entry.version, protocol = protocol, port = port }, result);
                return result.value;
            }
            finally { client.close(); }
        }
    }
}
