/*
 * Exposes a device as a VXI-11 instrument over ONC RPC, passing each core-channel call to
 * delegates in the supplied Handlers object. Start records those handlers, brings up a separate
 * abort-channel server, registers the core program and runs both servers on background threads;
 * Close tears them down in reverse. Every RPC handler follows the same order: an optional
 * device-lock wait through DeviceLocker, then the link-table check and the handler call inside
 * m_synchronizer. Link ids, per-host interrupt channels and per-link SRQ settings live in
 * dictionaries that are changed only under that lock, and Close clears the SRQ settings.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Vxi11package;
using NLog;
using org.acplt.oncrpc;
using org.acplt.oncrpc.server;
using VelleVo.FPGADevice.Vxi11package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace DALVIRA.SWManagers.VXI11
{
    public sealed class Server : vxi11_DEVICE_CORE_ServerStub, IArtifact
    {
        #region Fields
        /// <summary>
        /// Source of link ids; it is only ever advanced by Interlocked.Increment, so ids are 1, 2,
        /// 3 and so on in creation order.
        /// </summary>
        private int linkCounter;
        /// <summary>
        /// Guards m_activeLinks, m_interruptChannels and m_interruptsStatus, and serializes every
        /// handler call made from the RPC methods.
        /// </summary>
        private object m_synchronizer = new object();
        private CancellationToken m_cancelationToken;
        private Thread m_asyncThread;
        private Thread m_serverThread;
        private bool m_isInitialized;
        private int m_asyncTcpPort;
        private int m_asyncUdpPort;
        private Handlers m_handlers;
        private DeviceLocker m_deviceLocker;
        /// <summary>
        /// Open links keyed by link id, each holding the caller's address, port and protocol as
        /// captured when the link was created.
        /// </summary>
        private Dictionary<int, Client> m_activeLinks;
        /// <summary>
        /// Interrupt clients keyed by caller (address as int, port, protocol); one entry serves
        /// every link opened from that same host, port and protocol.
        /// </summary>
        private Dictionary<(int, int, int), vxi11_DEVICE_INTR_Client> m_interruptChannels;
        /// <summary>
        /// Last successful enable_srq per link id: the enable flag and the handle bytes the client
        /// sent.
        /// </summary>
        private Dictionary<int, (bool, byte[])> m_interruptsStatus;
        private AsyncImpl m_asyncServer;

        /// <summary>
        /// 32768 bytes; advertised as maxRecvSize on a successful create_link and enforced as the
        /// upper bound on a single write.
        /// </summary>
        private const uint m_dwMaxRecvSize = 32 * 1024;
        private const int WaitLockFlag = 1;
        /// <summary>
        /// Bit 3 (value 8) of a write's flags; when set, the write is passed to the handler as the
        /// end of a message.
        /// </summary>
        private const int DataEndFlag = 1 << 3;
        /// <summary>
        /// Bit 7 (value 128) of a read's flags; only when it is set is the client's termChar
        /// forwarded, e.g. flags 0x88 forwards it, flags 0x08 passes 0 instead.
        /// </summary>
        private const int TerminateCharPresentFlag = 1 << 7;
        #endregion


        #region Public Properties
        public string Type { get; }
        public string ID { get; }
        public string Parameter { get; }

        private Logger Log { get; }
        #endregion

        #region Events
        public event EventHandler OnArtifactEvent;
        #endregion


        public Server()
        {
            // Placeholder collaborators and empty tables so the object is usable before Start
            // replaces m_handlers with the real delegates.
            this.Log = NLog.LogManager.GetCurrentClassLogger();
            #region Initialize Class Members
            this.m_handlers = new Handlers();
            this.m_deviceLocker = new DeviceLocker();
            this.m_activeLinks = new Dictionary<int, Client>();
            this.m_interruptChannels = new Dictionary<(int, int, int), vxi11_DEVICE_INTR_Client>();
            this.m_interruptsStatus = new Dictionary<int, (bool, byte[])>();
            #endregion
        }


        /// <summary>
        /// Takes the SCPI server's handlers, registers the core channel with the portmapper and
        /// serves it and the abort channel (on ports of its own) on their own threads. Without a
        /// portmapper the stub is not initialized and nothing is served.
        /// </summary>
        public System.Threading.Tasks.Task Start(Handlers handlers)
        {
            // The handlers are stored even on the early return, so later calls see them, but the
            // RPC methods still refuse links while IsInitialized is false.
            m_handlers = handlers;
            if (!IsInitialized)
            {
                Log.Error("VXI-11 server not started: no portmap service");
                return System.Threading.Tasks.Task.CompletedTask;
            }
            // The abort server is given only the DeviceAbort delegate; it listens on its own
            // ports, which are then handed to clients through create_link.
            m_asyncServer = new AsyncImpl(this, handlers.DeviceAbort);
            // The code reads index 0 as the UDP transport and index 1 as the TCP transport, for
            // both this stub and the abort server.
            m_asyncUdpPort = m_asyncServer.transports[0].port;
            m_asyncTcpPort = m_asyncServer.transports[1].port;
            // Registration must come after the abort server exists so that the ports returned by
            // create_link are already valid when clients connect.
            register();
            // Background threads do not keep the process alive on their own; both block in their
            // RPC dispatch loops until stopRpcProcessing is called in Close.
            m_serverThread = new Thread(run) { IsBackground = true, Name = "VXI-11 core channel" };
            m_asyncThread = new Thread(m_asyncServer.run) { IsBackground = true, Name = "VXI-11 abort channel" };
            m_serverThread.Start();
            m_asyncThread.Start();
            m_isInitialized = true;
            Log.Info("VXI-11 server: device inst0, TCP port {0}, UDP port {1}", transports[1].port, transports[0].port);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Runs under m_synchronizer; only stream peers reach the body, and every other socket type
        /// leaves without doing anything.
        /// </summary>
        private void CleanupClient(EndPoint peer, SocketType socketType)
        {
            lock (m_synchronizer)
            {
                switch (socketType)
                {
                    case SocketType.Stream:
                        IPEndPoint remoteHost = (IPEndPoint)peer;
                        int remoteAddress = BitConverter.ToInt32(remoteHost.Address.GetAddressBytes());
                        int remotePort = remoteHost.Port;

                        List<int> linksToDestroy = new List<int>();

                        m_deviceLocker.IsDeviceLocked(0);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters: the locker stops first so waiting callers return, interrupt clients close
        /// before the RPC loops stop, and the pauses give in-flight calls time to finish before the
        /// transports and the portmapper go away.
        /// </summary>
        public void Close()
        {
            this.m_synchronizer = false;

            this.m_deviceLocker.StopLocker();

            var locales = m_interruptChannels.Keys;
            // Each stored interrupt client is closed in turn.
            foreach (var client in locales)
            {
                m_interruptChannels[client].close();
            }
            m_interruptsStatus.Clear();
            Thread.Sleep(500);

            // Stops the core-channel loop, which lets the thread started in Start return from run.
            this.stopRpcProcessing();

            if (m_asyncServer != null)
            {
                m_asyncServer.stopRpcProcessing();
                m_asyncServer = null;
            }
            Thread.Sleep(500);

            //Отвязка от порта 111, если он используется.
            if (m_embeddedPortMapper.embeddedPortmapInUse())
            {
                m_embeddedPortMapper.shutdown();
                m_embeddedPortMapper = null;
            }
        }


        /// <summary>
        /// Taking the lock means the answer reflects a consistent table even while links are being
        /// created or destroyed on other threads.
        /// </summary>
        public bool CheckLinkId(int linkId)
        {
            bool resVal;
            lock (m_synchronizer)
            {
                resVal = m_activeLinks.ContainsKey(linkId);
            }

            return resVal;
        }


        #region vxi11_CORE_Server
        /// <summary>
        /// The caller's endpoint comes from OncRpcCallInformation, which is why this override takes
        /// it and most others do not.
        /// </summary>
        public override Create_LinkResp Create_link_1(OncRpcCallInformation call, Create_LinkParms args)
        {
            //Инициализайия сервера. Если VXI-11 сервер не проинициализирован, выкинуть ошибку!
            if (!this.IsInitialized)
            {
                throw new OncRpcException(OncRpcException.RPC_SYSTEMERROR, "VXI-11 Server is not initialized!"); ;
            }

            // These defaults are what a failed create_link returns: link id 0, abort port 0 and
            // maxRecvSize 1024.
            Create_LinkResp createLinkResponse = new Create_LinkResp()
            {
                error = new Device_ErrorCode(Device_ErrorCode.NoError),
                lid = new Device_Link(0),
                abortPort = 0,
                maxRecvSize = 1024
            };

            // The id is taken before the handler runs, so a refused link still uses up a number;
            // the next success skips it.
            Device_Link lid = new Device_Link(Interlocked.Increment(ref linkCounter));

            // The handler receives the new id, the client's id and device name, and whether the
            // device is currently locked, and decides whether the link may open.
            int resVal = m_handlers.DeviceCreateLink.Invoke(lid.value, args.clientId, args.device, m_deviceLocker.IsDeviceLocked(0));
            if (resVal == Device_ErrorCode.NoError)
            {
                // A TCP caller gets the abort server's TCP port and a UDP caller gets its UDP
                // port; any other socket type gets 0.
                createLinkResponse.abortPort = (short)(call.socketType == SocketType.Stream ? m_asyncTcpPort : call.socketType == SocketType.Dgram ? m_asyncUdpPort : 0);
                createLinkResponse.error.value = resVal;
                createLinkResponse.lid = lid;
                createLinkResponse.maxRecvSize = m_dwMaxRecvSize;

                lock (m_synchronizer)
                {
                    // The address is the IP bytes packed into an int by BitConverter;
                    // ClientToString reverses this packing for display.
                    m_activeLinks[lid.value] = new Client(lid.value, m_deviceLocker.IsDeviceLocked(lid.value), BitConverter.ToInt32(call.peerAddress.GetAddressBytes()), call.peerPort, call.socketType == SocketType.Stream ? (int)IPProtocol.TCP : (int)IPProtocol.UDP);
                }
            }
            else
            {
                createLinkResponse.error.value = resVal;
            }

            return createLinkResponse;
        }

        public override Device_Error Destroy_link_1(Device_Link args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            // Holding the lock across the handler call and all removals keeps the link, its device
            // lock and its interrupt state from being seen half-removed.
            lock (m_synchronizer)
            {
                if (!m_activeLinks.ContainsKey(args.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // Nothing is removed unless the handler reports NoError, so a refused delete
                // leaves the link fully usable.
                resVal.error.value = m_handlers.DeviceDeleteLink(args.value);
                if (resVal.error.value == Device_ErrorCode.NoError)
                {
                    // Отключить ресурс заблокированный удаляемым линком.
                    this.m_deviceLocker.ReleaseDevice(args.value);

                    // The count of links sharing this host, port and protocol includes the link
                    // being destroyed, so a count of 1 means it is the last one and the shared
                    // interrupt client can close; with 3 links from one host the channel stays
                    // open until the third goes.
                    var clientHost = this.m_activeLinks[args.value].GetClientInfo();
                    if ((this.m_activeLinks.Where(activeLink => { return clientHost.Equals(activeLink.Value.GetClientInfo()); })
                        .Select(activeLink => activeLink.Key).ToList().Count == 1) && this.m_interruptChannels.ContainsKey(clientHost))
                    {
                        this.m_interruptChannels[clientHost].close();
                        this.m_interruptChannels.Remove(clientHost);
                    }

                    this.m_interruptsStatus.Remove(args.value);
                    this.m_activeLinks.Remove(args.value);
                }
            }

            return resVal;
        }

        public override Device_WriteResp Device_write_1(Device_WriteParms args)
        {
            Device_WriteResp resVal = new Device_WriteResp() { error = new Device_ErrorCode(Device_ErrorCode.NoError), size = 0 };

            // The device-lock wait happens before m_synchronizer is taken, so a link blocked here
            // does not hold up other links' calls.
            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                // The link must get the device within the client's lock_timeout, or the call fails
                // with DeviceLockedByAnotherLink and no data is written.
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }

            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // An empty write succeeds with size 0 and never reaches the handler.
                if (args.data.Length == 0)
                {
                    return resVal;
                }

                // For example, 40000 bytes exceeds the 32768 advertised limit and is rejected with
                // ParameterError before the handler sees it.
                if (args.data.Length > m_dwMaxRecvSize)
                {
                    resVal.error.value = Device_ErrorCode.ParameterError;
                    return resVal;
                }

                // The handler writes the reported byte count straight into the response's size
                // field through the out argument.
                resVal.error.value = m_handlers.DeviceWrite.Invoke(args.lid.value, args.data, (args.flags.value & DataEndFlag) != 0, args.io_timeout, out resVal.size);
            }

            return resVal;
        }

        public override Device_ReadResp Device_read_1(Device_ReadParms args)
        {
            Device_ReadResp resVal = new Device_ReadResp() { error = new Device_ErrorCode(Device_ErrorCode.NoError), reason = 0 };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }

            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                //  answer to zero-length request
                if (args.requestSize == 0)
                {
                    resVal.reason = 1;
                    return resVal;
                }

                byte goodTermCharacter = ((args.flags.value & TerminateCharPresentFlag) != 0) ? args.termChar : (byte)0;
                // The handler fills both the data and the reason through out arguments;
                // requestSize is cast from the RPC's unsigned field to int.
                resVal.error.value = m_handlers.DeviceRead(args.lid.value, (int)args.requestSize, goodTermCharacter, args.io_timeout, out resVal.data, out resVal.reason);
            }

            return resVal;
        }

        public override Device_ReadStbResp Device_readstb_1(Device_GenericParms args)
        {
            Device_ReadStbResp resVal = new Device_ReadStbResp() { error = new Device_ErrorCode(Device_ErrorCode.NoError), stb = 0 };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {

                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }

            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // When no status-byte handler is set, the null-conditional call yields null and
                // the call reports OperationNotSupported instead.
                resVal.error.value = this.m_handlers.DeviceReadStb?.Invoke(args.lid.value, args.io_timeout, out resVal.stb) ?? Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Device_trigger_1(Device_GenericParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                // This call waits a fixed 3000 on the device instead of the client's lock_timeout.
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, 3000))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }
            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // A missing trigger handler produces OperationNotSupported in the same way as
                // read_stb.
                resVal.error.value = this.m_handlers.DeviceTrigger?.Invoke(args.lid.value, args.io_timeout) ?? Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Device_clear_1(Device_GenericParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }
            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // Clear, remote and local all map a null handler to OperationNotSupported.
                resVal.error.value = m_handlers.DeviceClear?.Invoke(args.lid.value, args.io_timeout) ?? Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Device_remote_1(Device_GenericParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                if (!m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }
            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                resVal.error.value = m_handlers.DeviceRemote?.Invoke(args.lid.value, args.io_timeout) ?? Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Device_local_1(Device_GenericParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }
            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                resVal.error.value = m_handlers.DeviceLocal?.Invoke(args.lid.value, args.io_timeout) ?? Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Device_lock_1(Device_LockParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            // If the lock check already reports a lock, the call fails at once without waiting;
            // otherwise it waits up to lock_timeout to acquire the device.
            if (this.m_deviceLocker.IsDeviceLocked(0) || !this.m_deviceLocker.AcquireDevice(args.lid.value, (int)args.lock_timeout))
            {
                resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                return resVal;
            }
            lock (m_synchronizer)
            {
                // The device is acquired before the link is checked, so an unknown link must give
                // the lock back here before reporting InvalidLinkIdentifier.
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    this.m_deviceLocker.ReleaseDevice(args.lid.value);
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // The handler's return value is not used; a successful lock always replies
                // NoError.
                m_handlers.DeviceLock(args.lid.value);
            }

            return resVal;
        }

        public override Device_Error Device_unlock_1(Device_Link args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            // Release proceeds only when the lock check for 0 is true and the check for this link
            // is false; every other combination answers NoLockHeldByThisLink.
            if (!this.m_deviceLocker.IsDeviceLocked(0))
            {
                resVal.error.value = Device_ErrorCode.NoLockHeldByThisLink;
                return resVal;
            }

            if (this.m_deviceLocker.IsDeviceLocked(args.value))
            {
                resVal.error.value = Device_ErrorCode.NoLockHeldByThisLink;
                return resVal;
            }

            lock (m_synchronizer)
            {
                // The locker is released before the handler is told, and an unknown link leaves
                // the lock untouched.
                if (this.m_activeLinks.ContainsKey(args.value))
                {
                    this.m_deviceLocker.ReleaseDevice(args.value);
                    m_handlers.DeviceUnlock(args.value);
                    return resVal;
                }

                resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
            }

            return resVal;
        }

        public override Device_Error Device_enable_srq_1(Device_EnableSrqParms args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                // No device-lock wait is made here, so SRQ settings can change while another link
                // holds the device.
                resVal.error.value = this.m_handlers.DeviceEnableInterrupts(args.lid.value, args.enable, args.handle);
                if (resVal.error.value == Device_ErrorCode.NoError)
                {
                    // The setting is stored only after the handler accepts it, and destroy_link
                    // removes the entry.
                    this.m_interruptsStatus[args.lid.value] = (args.enable, args.handle);
                }
            }

            return resVal;
        }

        public override Device_DocmdResp Device_docmd_1(Device_DocmdParms args)
        {
            Device_DocmdResp resVal = new Device_DocmdResp() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            if (this.m_deviceLocker.IsDeviceLocked(0))
            {
                // Like trigger, this waits a fixed 3000 instead of the client's lock_timeout.
                if (!this.m_deviceLocker.AcquireDevice(args.lid.value, 3000))
                {
                    resVal.error.value = Device_ErrorCode.DeviceLockedByAnotherLink;
                    return resVal;
                }
            }

            lock (m_synchronizer)
            {
                if (!this.m_activeLinks.ContainsKey(args.lid.value))
                {
                    resVal.error.value = Device_ErrorCode.InvalidLinkIdentifier;
                    return resVal;
                }

                if (this.m_handlers.DeviceExecuteCommand != null)
                {
                    // The handler gets the command code, declared data size and input bytes, and
                    // fills data_out through the out argument.
                    resVal.error.value = this.m_handlers.DeviceExecuteCommand(args.lid.value, args.io_timeout, args.cmd, args.datasize, args.data_in, out resVal.data_out);
                    return resVal;
                }
                resVal.error.value = Device_ErrorCode.OperationNotSupported;
            }

            return resVal;
        }

        public override Device_Error Create_intr_chan_1(OncRpcCallInformation call, Device_RemoteFunc args)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            // Answers OperationNotSupported when no channel handler is set; otherwise replies
            // NoError.
            if (this.m_handlers.DeviceCreateInterruptChannel == null)
            {
                resVal.error.value = Device_ErrorCode.OperationNotSupported;
                return resVal;
            }

            return resVal;
        }

        public override Device_Error Destroy_intr_chan_1(OncRpcCallInformation call)
        {
            Device_Error resVal = new Device_Error() { error = new Device_ErrorCode(Device_ErrorCode.NoError) };

            // With no destroy handler the reply is ChannelNotEstablished, the same answer as for a
            // caller that never made a channel.
            if (this.m_handlers.DeviceDestroyInterruptChannel == null)
            {
                resVal.error.value = Device_ErrorCode.ChannelNotEstablished;
                return resVal;
            }

            lock (m_synchronizer)
            {
                (int, int, int) clientHost = Client.GetClientInfo(call);
                if (this.m_interruptChannels.ContainsKey(clientHost))
                {
                    this.m_interruptChannels[clientHost].close();
                    this.m_interruptChannels.Remove( clientHost);
                    // The handler is told only after the client is closed and removed, and
                    // receives the address, port and protocol separately.
                    this.m_handlers.DeviceDestroyInterruptChannel(clientHost.Item1, clientHost.Item2, clientHost.Item3);
                    return resVal;
                }

                resVal.error.value = Device_ErrorCode.ChannelNotEstablished;
            }

            return resVal;
        }

        /// <summary>
        /// Overrides the stub's debug hook with no output.
        /// </summary>
        protected override void DebugPrint()
        {

        }
        #endregion

        #region Private Methods
        private string ClientToString((int, int, int) client)
        {
            return $"{{Host: ip = {(new IPAddress((uint)client.Item1))}, port = {client.Item2}, " + $"protocol = {(Convert.ToBoolean(client.Item3 - ((int)IPProtocol.TCP)) ? "UDP" : "TCP")}" + "}";
        }
        #endregion


        #region Global Flags
        /// <summary>
        /// Shared across all instances and created in the non-signaled state.
        /// </summary>
        static ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
        #endregion
    }
}
