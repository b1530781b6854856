#define PURE
#undef DEBUG

using System;
using org.acplt.oncrpc;
using org.acplt.oncrpc.server;

namespace VelleVo.FPGADevice.Vxi11package
{
    /// <summary>
    /// Receives the service-request callback, procedure 30, for program 395185, version 1, on UDP
    /// and TCP sharing one port.
    /// </summary>
    public abstract class vxi11_DEVICE_INTR_ServerStub : OncRpcServerStub, OncRpcDispatchable
	{
		public vxi11_DEVICE_INTR_ServerStub() : this(0) { }

        public vxi11_DEVICE_INTR_ServerStub(int port) : this(null /* noBind */, port) { }

        public vxi11_DEVICE_INTR_ServerStub(System.Net.IPAddress bindAddr, int port)
		{
			// Register all our versions with the UDP/TCP transport handler
			info = new OncRpcServerTransportRegistrationInfo[]{
				new OncRpcServerTransportRegistrationInfo(395185, 1)
				
			};
			// Create a new serverTransport handler for both UDP and TCP. Both
			// will be bound to the same port number. Then register the transport
			// handler with the lower layer RPC server process.
	 transports =	 new OncRpcServerTransport [] { 
				new OncRpcUdpServerTransport(this, bindAddr, port, info, 32768),
				new OncRpcTcpServerTransport(this, bindAddr, port, info, 32768)
				};

		}

        /**
	 * Dispatches incoming ONC/RPC calls of different version
	 * and checks versions.
	 * Should only be called from within Remote Tea classes.
	 *
	 * @param call ONC/RPC call information class for an incoming ONC/RPC
	 *             call.
	 * @param program Program number of call to dispatch.
	 * @param version Version number of call to dispatch.
	 * @param procedure Procedure number of call to dispatch.
	 * @throws OncRpcException if dispatching the that incoming call fails in
	 *         a fatal way.
	 */
        public void dispatchOncRpcCall(OncRpcCallInformation call, int program, int version, int procedure) 
        {
			// Only the version is checked here; unlike the core stub, the program number is not
			// compared.
			if (version == 1) {
				switch (procedure) {
				case 30:
					Device_SrqParms device_intr_srq_1_arg = new Device_SrqParms();
					call.retrieveCall(device_intr_srq_1_arg);
					Device_intr_srq_1(device_intr_srq_1_arg);
					// The void reply is sent only after Device_intr_srq_1 returns.
					call.reply(XdrVoid.XDR_VOID);
					break;
				default:
					call.failProcedureUnavailable();
					break;
				}
			} else { // unsupported vXI11 version number
				// An unsupported version is answered with program-unavailable, not with the
				// version-mismatch reply the core stub sends.
				call.failProgramUnavailable();
			}
		}

		public abstract void Device_intr_srq_1(Device_SrqParms arg1) ;
    }
}
