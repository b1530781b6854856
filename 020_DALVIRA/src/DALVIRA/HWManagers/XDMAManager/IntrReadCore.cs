/*
 * Describes the interrupt-read core on the m_axi_lite bus and initializes it once through the
 * driver inherited from IntrCore. It keeps the same one-time Init pattern as the acknowledge core:
 * the first Init starts privateInit, later calls and IsInited wait on the stored task, and
 * IsInited reports false before any Init.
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
    public class IntrReadCore : IntrCore, IArtifact, ICoreSelector
    {
        public string Type { get => "ipcores"; }
        public string ID { get => "intr_read"; }
        public string Parameter { get => ""; }
        public string Bus { get => "m_axi_lite"; }
        public string CoreName { get => "axi_gpio_intr"; }
        public bool IsInited { 
            get
            {
                if (initTask != null)
                {
                    // Blocks until initialization ends and returns its result, so reading this
                    // property right after Init was started can stall the caller.
                    return initTask.GetAwaiter().GetResult();
                }
                return false;
            }
        }

        public IntrReadCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log.Trace("ctor complete");
        }

        public event EventHandler OnArtifactEvent;
        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate)
        {
        }

        public void SetNode(NodeParam param)
        {
            // The manager calls this before Init, binding the core to the node it found for this
            // core's bus and core name.
            nodeParam = param;
        }

        public async Task<bool> Init()
        {
            if (initTask == null)
            {
                // The factory returns Task<Task<bool>>; Unwrap stores the inner task at once, so
                // every later Init and IsInited awaits the same result.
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
                // The second argument is uint.MaxValue (all 32 bits set), where the acknowledge
                // core passes 0.
                SetIntr(0, uint.MaxValue);
                return await Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }
    }
}
