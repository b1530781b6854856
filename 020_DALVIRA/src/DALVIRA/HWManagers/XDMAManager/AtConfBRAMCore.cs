/*
 * Abstract base for BRAM-backed cores, holding the driver wrapper, node parameters set later by
 * subclasses, a per-class logger and an init task that stays null until a subclass assigns it.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    public abstract class AtConfBRAMCore
    {

        protected DriverUtils.NodeParam nodeParam;
        protected IDriverWrapper driver;
        protected Task<bool> initTask;

        protected Logger Log { get; }

        public AtConfBRAMCore(IDriverWrapper driverInterface)
        {
            Log = LogManager.GetCurrentClassLogger();
            driver = driverInterface;
            initTask = null;
        }
    }
}
