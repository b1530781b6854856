/*
 * Represents the strobe cores, one object per node whose core name matches "*_strobe", all sharing
 * one driver. The manager builds a single prototype by reflection and then calls CreateInstance
 * for each matching node. A static dictionary keyed by the name after the last '/' hands out one
 * instance per name, and the first name claims the prototype itself. SetStrobe writes the fixed
 * 8-byte buffer to the node's offset. MonitorChannel routes a driver interrupt line to IrqSignal,
 * which raises IntcEvent for subscribers.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    public class StrobeCore : IMultiCoreSelector, ICoreSelector, IArtifact
    {
        private static Dictionary<string, StrobeCore> staticStrobeDictionary = new Dictionary<string, StrobeCore>();
        private string privateParameter = "undefined";
        private IDriverWrapper driver;
        private Task<bool> initTask;
        private NodeParam nodeParam;
        private object synchroRoot;
        private UInt64[] strobeBuffer;

        public string Bus => "m_axi_lite";

        public string CoreName => "*_strobe";

        private Logger Log { get; }
        public bool IsInited => initTask.GetAwaiter().GetResult();
        public string Type => "ipcores";

        public string ID => privateParameter;

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public StrobeCore(IDriverWrapper driverWrapper)
        {
            Log = LogManager.GetCurrentClassLogger();
            driver = driverWrapper;
            strobeBuffer = new UInt64[1];
            synchroRoot = new object();
            initTask = Init();
            strobeBuffer[0] = 0xEBACA08D;
        }

        IMultiCoreSelector IMultiCoreSelector.CreateInstance(string param)
        {
            // Example: "top/a_strobe" gives "a_strobe"; with no '/', LastIndexOf is -1 and nothing
            // is removed.
            string param1 = param.Remove(0, param.LastIndexOf('/') + 1);
            if (staticStrobeDictionary.Count == 0)
            {
                privateParameter = param1;
                staticStrobeDictionary[param1] = this;
            }
            else
            if (staticStrobeDictionary.ContainsKey(param1))
            {
                // A repeated name creates nothing and returns the instance already stored under
                // it.
                Log.Warn("Attempted to create duplicate {0} strobe", privateParameter);
            }
            else
            {
                // The new instance's constructor runs its own Init and allocates its own buffer
                // and lock.
                staticStrobeDictionary[param1] = new StrobeCore(driver);
                staticStrobeDictionary[param1].privateParameter = param1;
            }
            return staticStrobeDictionary[param1];
        }

        public async Task<bool> Init()
        {
            return await Task.FromResult(driver.IsInitialized());
        }

        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }

        public event Action IntcEvent;

        [MethodMark]
        public void MonitorChannel(byte channel)
        {
            lock (synchroRoot)
            {
                driver.WatchIrqEvent(channel, new IrqSignal(IrqSignal));
            }
        }
        [MethodMark]
        public void UnMonitorChannel(byte channel)
        {
            lock (synchroRoot)
            {
                // A new delegate over the same method and instance compares equal to the one
                // added, so the driver can match it for removal.
                driver.UnwatchIrqEvent(channel, new IrqSignal(IrqSignal));
            }
        }

        public void IrqSignal(object sender, EventArgs args)
        {
            IntcEvent?.Invoke();
        }

        [MethodMark]
        public void SubscribeIRq(Action func)
        {
            IntcEvent += func;
        }
        [MethodMark]
        public void UnSubscribeIRq(Action func)
        {
            IntcEvent -= func;
        }
        [MethodMark]
        public unsafe void SetStrobe()
        {
            lock (synchroRoot)
            {
                // Pins the buffer so the garbage collector can't move it while the driver reads
                // through the pointer.
                fixed (void* p1 = &strobeBuffer[0])
                {
                    // Writes sizeof(UInt64), 8 bytes, from the start of the buffer to the node's
                    // write BAR at the node's offset.
                    driver.Write(nodeParam, 0, p1, 0, sizeof(UInt64));
                }
                Log.Trace($"Set {privateParameter} strobe addr  {nodeParam._offset:X2}");
            }
        }
    }
}
