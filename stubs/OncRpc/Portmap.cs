// Stand-in for the outside library org.acplt.oncrpc (an ONC/RPC library that no registry serves):
// the embedded portmapper (program 100000 version 2 on port 111), started when none runs on
// this machine. Written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using org.acplt.oncrpc.server;

namespace org.acplt.oncrpc.apps.jportmap
{
    public class OncRpcEmbeddedPortmap
    {
        private readonly PortmapServer m_server;

        /// <summary>
        /// Starts a portmapper in this process unless one answers on port 111 within
        /// checkTimeout milliseconds. A port that can't be bound throws IOException.
        /// </summary>
        public OncRpcEmbeddedPortmap(int checkTimeout)
        {
            if (isPortmapRunning(checkTimeout)) return;
            try { m_server = new PortmapServer(); }
            catch (SocketException e) { throw new IOException("Port " + OncRpcMessage.PMAP_PORT + ": " + e.Message, e); }
            new Thread(m_server.run) { IsBackground = true, Name = "Embedded portmap" }.Start();
        }

        /// <summary>True when a portmapper answers the null procedure on this machine.</summary>
        public static bool isPortmapRunning(int checkTimeout)
        {
            try
            {
                var client = new OncRpcClient(IPAddress.Loopback, OncRpcMessage.PMAP_PROGRAM, OncRpcMessage.PMAP_VERSION, OncRpcMessage.PMAP_PORT, OncRpcMessage.TCP) { Timeout = checkTimeout };
                try { client.call(0, OncRpcMessage.PMAP_VERSION, XdrVoid.XDR_VOID, XdrVoid.XDR_VOID); }
                finally { client.close(); }
                return true;
            }
            catch (OncRpcException)
            {
                return false;
            }
        }

        public bool embeddedPortmapInUse() => m_server != null;

        public void shutdown() => m_server?.stopRpcProcessing();

        private sealed class MappingList : XdrAble
        {
            public List<PortmapMapping> items;
            public void xdrEncode(XdrEncodingStream xdr)
            {
                foreach (var mapping in items)
                {
                    xdr.xdrEncodeBoolean(true);
                    mapping.xdrEncode(xdr);
                }
                xdr.xdrEncodeBoolean(false);
            }
            public void xdrDecode(XdrDecodingStream xdr) => throw new NotSupportedException();
        }

        /// <summary>Keeps the mappings; SET, UNSET, GETPORT and DUMP of portmap version 2.</summary>
        private sealed class PortmapServer : OncRpcServerStub, OncRpcDispatchable
        {
            private readonly List<PortmapMapping> m_mappings = new List<PortmapMapping>();

            public PortmapServer()
            {
                info = new[] { new OncRpcServerTransportRegistrationInfo(OncRpcMessage.PMAP_PROGRAM, OncRpcMessage.PMAP_VERSION) };
                transports = new OncRpcServerTransport[] {
                    new OncRpcUdpServerTransport(this, null, OncRpcMessage.PMAP_PORT, info, 8192),
                    new OncRpcTcpServerTransport(this, null, OncRpcMessage.PMAP_PORT, info, 8192)
                };
                foreach (var transport in transports)
                    m_mappings.Add(new PortmapMapping { program = OncRpcMessage.PMAP_PROGRAM, version = OncRpcMessage.PMAP_VERSION, protocol = transport.protocol, port = OncRpcMessage.PMAP_PORT });
            }

            public void dispatchOncRpcCall(OncRpcCallInformation call, int program, int version, int procedure)
            {
                if (program != OncRpcMessage.PMAP_PROGRAM) { call.failProgramUnavailable(); return; }
                // rpcbind versions 3 and 4 are not served; their clients fall back to version 2.
                if (version != OncRpcMessage.PMAP_VERSION) { call.failProgramMismatch(OncRpcMessage.PMAP_VERSION, OncRpcMessage.PMAP_VERSION); return; }
                var args = new PortmapMapping();
                lock (m_mappings)
                {
                    switch (procedure)
                    {
                        case 0:
                            call.retrieveCall(XdrVoid.XDR_VOID);
                            call.reply(XdrVoid.XDR_VOID);
                            break;
                        case OncRpcMessage.PMAP_SET:
                            call.retrieveCall(args);
                            bool free = !m_mappings.Exists(m => m.program == args.program && m.version == args.version && m.protocol == args.protocol);
                            if (free) m_mappings.Add(args);
                            call.reply(new XdrInt(free ? 1 : 0));
                            break;
                        case OncRpcMessage.PMAP_UNSET:
                            call.retrieveCall(args);
                            call.reply(new XdrInt(m_mappings.RemoveAll(m => m.program == args.program && m.version == args.version) > 0 ? 1 : 0));
                            break;
                        case OncRpcMessage.PMAP_GETPORT:
                            call.retrieveCall(args);
                            var found = m_mappings.Find(m => m.program == args.program && m.version == args.version && m.protocol == args.protocol);
                            call.reply(new XdrInt(found?.port ?? 0));
                            break;
                        case OncRpcMessage.PMAP_DUMP:
                            call.retrieveCall(XdrVoid.XDR_VOID);
                            call.reply(new MappingList { items = m_mappings });
                            break;
                        default:
                            call.failProcedureUnavailable();
                            break;
                    }
                }
            }
        }
    }
}
