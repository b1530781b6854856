using System;
using DALVIRA.HWManagers.XDMAManager.Wrapper;

namespace DALVIRA.HWManagers.XDMAManager.Factory
{
    /// <summary>
    /// Hands out the one driver wrapper of the process: with XDMAmock=1 the XDMA device stand-in,
    /// else the Linux driver over the device files named by the setting XDMAdevice (the driver's
    /// usual /dev/xdma0 when unset).
    /// </summary>
    public class DriverWrapperFactory : IDriverWrapperFactory
    {
        private static readonly DriverWrapperFactory factory = new DriverWrapperFactory();
        private IDriverWrapper wrapper;

        public static DriverWrapperFactory GetFactory() => factory;

        public IDriverWrapper GetWrapperInstance()
        {
            lock (this)
                return wrapper ??= (Environment.GetEnvironmentVariable("XDMAmock") ?? "0").Equals("1")
                    ? new XdmaDeviceStandIn()
                    : new LinuxDriverWrapper(Environment.GetEnvironmentVariable("XDMAdevice") ?? "/dev/xdma0");
        }
    }
}
