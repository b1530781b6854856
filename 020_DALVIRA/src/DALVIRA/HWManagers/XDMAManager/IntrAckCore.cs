/*
 * Describes the interrupt-acknowledge core on the m_axi_lite bus and sets it up once through the
 * driver and SetIntr it inherits from IntrCore. Init starts privateInit a single time and keeps
 * the unwrapped task, so later Init calls and IsInited share its result. IsInited is false until
 * Init has run. privateInit calls SetIntr(0, 0) only when the driver reports itself initialized,
 * and otherwise completes with false.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    public class IntrAckCore : IntrCore, IArtifact, ICoreSelector
    {
        public string Type { get => "ipcores"; }
        public string ID { get => "intr_ack"; }
        public string Parameter { get => ""; }
        public string Bus { get => "m_axi_lite"; }
        public string CoreName { get => "axi_intr_ack"; }
        public bool IsInited { 
            get
            {
                if (initTask != null)
                {
                    // Blocks the caller until the shared init task ends, and a faulted init
                    // rethrows its exception here.
                    return initTask.GetAwaiter().GetResult();
                }
                return false;
            }
        }

        public IntrAckCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log.Trace("ctor complete");
        }

        public event EventHandler OnArtifactEvent;
        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate)
        {
        }

        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }

        public async Task<bool> Init()
        {
            if (initTask == null)
            {
                initTask = Task<Task<bool>>.Factory.StartNew(async () => {
                    return await privateInit();
                }).Unwrap();
            }
            return await initTask;
        }

        public async Task<bool> privateInit()
        {
            if (driver.IsInitialized())
            {
                SetIntr(0, 0);
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }
    }
}
