/*
 * Provides the pieces of an ONC/RPC device server that sit around device access: an abort handler
 * for the asynchronous channel, a record of a client's address, port and protocol, a per-device
 * lock shared by links, and a set of delegate slots that route device operations to externally
 * supplied code. AsyncImpl asks a Server to validate the link before it calls the abort delegate.
 * DeviceLocker keeps the owning link id and a manual-reset event together under one monitor.
 * Waiters block on that monitor until a release or a stop wakes them.
 */
#define PURE
#undef DEBUG

using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NLog;
using org.acplt.oncrpc;                 // The remote.Tea ONC/RPC API.
using org.acplt.oncrpc.server;

namespace DALVIRA.SWManagers.VXI11
{
    using VelleVo.FPGADevice.Vxi11package;
    using DALVIRA.SoftwareManager.Vxi11package;

    /// <summary>
    /// Serves the abort procedure of the asynchronous RPC program, and passes the address and port
    /// straight to the generated server stub.
    /// </summary>
    public sealed class AsyncImpl : vxi11_DEVICE_ASYNC_ServerStub
    {
        private Server _mServer;
        private Handlers.DeviceAbortDelegate _mDeviceAbortDelegate;

        public AsyncImpl(Server server, Handlers.DeviceAbortDelegate deviceAbortDelegate, IPAddress address = null, int port = 0) : base(address, port)
        {
            _mServer = server;
            _mDeviceAbortDelegate = deviceAbortDelegate;
        }

        public override Device_Error Device_abort_1(Device_Link arg)
        {
            // The error starts at 0 and is overwritten on both paths below.
            var deviceError = new Device_Error
            {
                error = new Device_ErrorCode(0)
            };

            if (!_mServer.CheckLinkId(arg.value))
            {
                deviceError.error.value = 4; // invalid link identifier
                return deviceError;
            }

            // The abort delegate runs only for links the server recognises, and its int result
            // becomes the reply's error code unchanged.
            deviceError.error.value = _mDeviceAbortDelegate(arg.value);

            return deviceError;
        }
    }

    /// <summary>
    /// Identifies a peer by packed IPv4 address, port and protocol number. The three-argument
    /// constructor leaves LinkId at 0 and LockedByLink false.
    /// </summary>
    public class Client
    {
        private int _mLinkId;
        private bool _mLockedByLink;
        private int _mHostAddr;
        private int _mHostPort;
        private int _mHostFamily;

        public int LinkId
        {
            get => _mLinkId;
            private set => _mLinkId = value;
        }

        public bool LockedByLink
        {
            get => _mLockedByLink;
            private set => _mLockedByLink = value;
        }

        public int HostAddr
        {
            get => _mHostAddr;
            private set => _mHostAddr = value;
        }

        public int HostPort
        {
            get => _mHostPort;
            private set => _mHostPort = value;
        }

        public int HostFamily
        {
            get => _mHostFamily;
            private set => _mHostFamily = value;
        }

        public Client(int hostAddr, int hostPort, int hostFamily)
        {
            HostAddr = hostAddr;
            HostPort = hostPort;
            HostFamily = hostFamily;
        }
        
        public Client(int linkId, bool lockedByLink, int hostAddr, int hostPort, int hostFamily)
        {
            LinkId = linkId;
            LockedByLink = lockedByLink;
            HostAddr = hostAddr;
            HostPort = hostPort;
            HostFamily = hostFamily;
        }

        /// <summary>
        /// HostAddr is reinterpreted as uint for IPAddress, and any family other than 6 prints as
        /// UDP.
        /// </summary>
        public override string ToString() =>
            $"{{Host: ip = {new IPAddress((uint)HostAddr)}, port = {HostPort}, " +
            $"protocol = {(HostFamily == 6 /* TCP */ ? "TCP" : "UDP")}}}";

        public bool Compare(Client client) => client.Equals(this);

        public (int, int, int) GetClientInfo()
        {
            return (_mHostAddr, _mHostPort, _mHostFamily);
        }

        /// <summary>
        /// Builds the same triple as the instance overload, but from an incoming call, so the two
        /// can be compared. The four address bytes are packed with BitConverter, and a stream
        /// socket maps to 6 while any other socket type maps to 17.
        /// </summary>
        public static (int, int, int) GetClientInfo(OncRpcCallInformation call)
        {
            return 
            (
                BitConverter.ToInt32(call.peerAddress.GetAddressBytes(), 0), 
                call.peerPort,
                (call.socketType == SocketType.Stream ? 6 /* TCP */ : 17 /* UDP */)
            );
        }
    }

    /// <summary>
    /// Gives a device to one link at a time. Repeated acquisition by the owner succeeds, and other
    /// links wait with a timeout.
    /// </summary>
    public class DeviceLocker
    {
        /// <summary>
        /// 0 means no link holds the device, so 0 can't itself be used as an owning link id.
        /// </summary>
        private int _lockingLink;
        /// <summary>
        /// Set while the device is free and reset while it is held; it also serves as the monitor
        /// object for lock, Wait and Pulse.
        /// </summary>
        private EventWaitHandle _deviceLocker;
        private bool _initialized;

        public DeviceLocker() : this(0){ }

        public DeviceLocker(int lockingLink)
        {
            _lockingLink = lockingLink;
            // Passing a nonzero link creates the locker already held by that link, with the event
            // reset.
            _deviceLocker = new EventWaitHandle(_lockingLink == 0 ? true : false, EventResetMode.ManualReset);
            _initialized = true;
        }

        /// <summary>
        /// Clearing the flag before PulseAll makes every woken waiter see the stop and return
        /// false.
        /// </summary>
        public void StopLocker()
        {
            _initialized = false;
            lock (_deviceLocker)
            {
                Monitor.PulseAll(_deviceLocker);
            }
        }

        /// <summary>
        ///     Waits until there is a specified device available to lock it and propagates true value. If don't wait
        ///     specified time, function returns false value and the process (of especially method caller)
        ///     will go on...
        /// </summary>
        public bool AcquireDevice(int link, int timeoutMs = 3000)
        {
            // Milliseconds for 'timeout' is clear here...
            lock (_deviceLocker)
            {
                // After StopLocker every acquisition fails, even for the current owner.
                if (!_initialized) return false;
                
                // Device is free
                if (_lockingLink == 0)
                {
                    _lockingLink = link;
                    _deviceLocker.Reset();
                    return true;
                }

                // Device is locked by that link already
                if (_lockingLink == link) return true;

                // We have to wait for the Pulse or when timeout expires
                if (!Monitor.Wait(_deviceLocker, timeoutMs)) return false;
                // Monitor.Wait() takes control and gives it back for some ms; if PulseAll is sent
                // and timeout expires, when _deviceLocker is free again. We have to again test...
                if (!_initialized) return false;
                // A wake-up alone doesn't mean the device is free, since PulseAll from StopLocker
                // also wakes waiters. The event is set only by ReleaseDevice, so it confirms a
                // real release. Example: link 5 holds the device, link 7 waits up to 3000 ms, link
                // 5 releases after 1 s, and link 7 sees the event set and takes ownership.
                if (_deviceLocker.WaitOne(0)) // wait 0 milliseconds to test if set
                {
                    _lockingLink = link;
                    _deviceLocker.Reset();
                    return true;
                }
                return false;
            }
        }

        public bool ReleaseDevice(int link)
        {
            lock (_deviceLocker)
            {
                // Only the owning link can release; a call from any other link returns false and
                // changes nothing.
                if (!_initialized || _lockingLink != link) return false;

                _lockingLink = 0;
                _deviceLocker.Set();
                // Only one waiter is woken, so only one of several waiting links gets the chance
                // to claim the device.
                Monitor.Pulse(_deviceLocker);
                return true;
            }
        }

        /// <summary>
        /// Reports whether a link other than linkId holds the device. Example: with link 5 holding
        /// it, IsDeviceLocked(5) is false while IsDeviceLocked(7) and IsDeviceLocked() are true.
        /// </summary>
        public bool IsDeviceLocked(int linkId = 0)
        {
            lock (_deviceLocker)
            {
                if (!_initialized || _lockingLink == 0) return false;
                return _lockingLink != linkId;
            }
        }

        public int GetLockingLinkId()
        {
            lock (_deviceLocker) 
            {
                // Returns 0 after a stop even if a link still held the device.
                return _initialized ? _lockingLink : 0;
            }
        }
    }

    /// <summary>
    ///     this is the class for handlers for server action
    /// </summary>
    public sealed class Handlers
    {
        /// <summary>
        /// Each delegate type fixes the signature of one device operation; the int returned by most
        /// of them is an error code.
        /// </summary>
        public delegate int CreateLinkDelegate(int newLink, int clientId, string deviceName, bool deviceLocked);
        public delegate int DeleteLinkDelegate(int linkToDelete);
        public delegate int DeviceAbortDelegate(int linkId);
        public delegate int DeviceClearDelegate(int linkId, int timeout);
        public delegate void DeviceCreateInterruptChannelDelegate(int hostAddr, int hostPort, int progNum, 
            int progVers, int progFamily);
        public delegate void DeviceDestroyInterruptChannelDelegate(int hostAddr, int hostPort, int progFamily);
        public delegate int DeviceEnableInterruptsDelegate(int linkId, bool interruptsEnabled, byte[] dataForHandle);
        public delegate int DeviceExecuteCommandDelegate(int linkId, int timeout, int commandId, int itemDataSize, 
            byte[] inputData, out byte[] outputData);
        public delegate int DeviceLocalDelegate(int linkId, int timeout);
        public delegate void DeviceLockDelegate(int linkId);
        public delegate int DeviceReadDelegate(int linkId, int requestedAmountInBytes, byte terminateChar, int timeout, out byte[] data, out int reason);
        public delegate int DeviceReadStbDelegate(int linkId, int timeout, out byte stb);
        public delegate int DeviceRemoteDelegate(int linkId, int timeout);
        public delegate int DeviceTriggerDelegate(int linkId, int timeout);
        public delegate void DeviceUnlockDelegate(int linkId);
        public delegate int DeviceWriteDelegate(int linkId, byte[] dataToWrite, bool endFlagPresent, int timeout, out int bytesWritten);

        /// <summary>
        /// These slots stay null until assigned, and are invoked by whichever code holds this
        /// Handlers instance.
        /// </summary>
        public CreateLinkDelegate DeviceCreateLink;
        public DeleteLinkDelegate DeviceDeleteLink;
        public DeviceWriteDelegate DeviceWrite;
        public DeviceReadDelegate DeviceRead;
        public DeviceClearDelegate DeviceClear;
        public DeviceReadStbDelegate DeviceReadStb;
        public DeviceLocalDelegate DeviceLocal;
        public DeviceRemoteDelegate DeviceRemote;
        public DeviceLockDelegate DeviceLock;
        public DeviceUnlockDelegate DeviceUnlock;
        public DeviceExecuteCommandDelegate DeviceExecuteCommand;
        public DeviceTriggerDelegate DeviceTrigger;
        public DeviceCreateInterruptChannelDelegate DeviceCreateInterruptChannel;
        public DeviceDestroyInterruptChannelDelegate DeviceDestroyInterruptChannel;
        public DeviceEnableInterruptsDelegate DeviceEnableInterrupts;
        public DeviceAbortDelegate DeviceAbort;
    }
}
