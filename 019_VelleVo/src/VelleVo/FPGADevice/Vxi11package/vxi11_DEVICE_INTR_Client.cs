/*
 * Calls the interrupt RPC program 395185 version 1 on a host. Its only operation sends
 * service-request parameters and expects no result, and the constructors select the port
 * explicitly or through the portmapper.
 */
using System.Net;
using org.acplt.oncrpc;

namespace VelleVo.FPGADevice.Vxi11package
{
    public class vxi11_DEVICE_INTR_Client : OncRpcClientStub
	{
        public vxi11_DEVICE_INTR_Client(IPAddress host, int protocol) : base(host, 395185, 1, 0 /* use portmapper */, protocol)
		{}

        public vxi11_DEVICE_INTR_Client(IPAddress host, int port, int protocol) : base(host, 395185, 1, port, protocol)
		{}

        public vxi11_DEVICE_INTR_Client(OncRpcClient client) : base(client)
        {}

        public vxi11_DEVICE_INTR_Client(IPAddress host, int program, int version, int protocol) : base(host, program, version, 0 /* use portmapper */, protocol)
        {}

        public vxi11_DEVICE_INTR_Client(IPAddress host, int program, int version, int port, int protocol) : base(host, program, version, port, protocol)
        {}

        public void device_intr_srq_1(Device_SrqParms arg1)
        {   
			    XdrVoid resultXdr = XdrVoid.XDR_VOID;  
			  // Procedure 30 of version 1 is invoked, and the void XDR result only consumes the
			  // empty reply.
			  client.call(30, 1, arg1,  resultXdr);
        }
     }
}
