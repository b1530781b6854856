/*
 * Drives and reads one GPIO strobe core through the driver wrapper, with one shared instance per
 * strobe name kept in a static dictionary. Each access pins the one-word strobeBuffer and makes a
 * single driver read or write at the node set by SetNode, so SetNode must run before any register
 * call. The offset is DATA_shift (0x0) or TRI_shift (0x4). Locking synchroRoot stops concurrent
 * calls on one instance from overwriting the shared buffer mid-transfer. SetReset builds a timed
 * pulse from SetBit and ResetBit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager
{
    public class GPIOCore : IMultiCoreSelector, ICoreSelector, IArtifact
    {
        /// <summary>
        /// Keyed by the last path segment passed to CreateInstance; being static, it is shared by
        /// every GPIOCore in the process, and entries are never removed.
        /// </summary>
        private static Dictionary<string, GPIOCore> staticGPIODictionary = new Dictionary<string, GPIOCore>();

        private string privateParameter = "undefined";

        public string Bus => "m_axi_lite";

        public string CoreName => "*_gpio";

        private NLog.Logger Log { get; }

        private IDriverWrapper driver;

        private Task<bool> initTask;

        private NodeParam nodeParam;

        private object synchroRoot;

        /// <summary>
        /// Blocks on initTask, which the constructor fills from Init, so this reports whether the
        /// driver was initialized when the object was built, not its current state.
        /// </summary>
        public bool IsInited => this.initTask.GetAwaiter().GetResult();

        public string Type => "ipcores";

        public string ID => privateParameter;

        public string Parameter => "";

        /// <summary>
        /// One-word transfer buffer shared by every register method; it is touched only under
        /// synchroRoot and pinned with fixed while the driver holds its address.
        /// </summary>
        private uint[] strobeBuffer;
        public event EventHandler OnArtifactEvent;

        private const uint TRI_shift = 0x4; // direction
        private const uint DATA_shift = 0x0; // input/output

        public GPIOCore(IDriverWrapper driverWrapper)
        {
            this.Log = NLog.LogManager.GetCurrentClassLogger();
            this.driver = driverWrapper;
            this.strobeBuffer = new uint[1];
            this.synchroRoot = new object();
            this.initTask = this.Init();

            // Only preloads the buffer; nothing reaches hardware until a register method runs.
            this.strobeBuffer[0] = 1;
        }
        IMultiCoreSelector IMultiCoreSelector.CreateInstance(string param)
        {
            // Keeps the text after the last '/', so "a/b/x_gpio" becomes "x_gpio"; with no '/',
            // LastIndexOf gives -1 and the whole string is kept.
            string tempKey = param.Remove(0, param.LastIndexOf('/') + 1);
            // The first call adopts this instance for its key. Each later unseen key gets a new
            // GPIOCore on the same driver, and a repeated key returns the stored entry.
            if (0 == staticGPIODictionary.Count)
            {
                privateParameter = tempKey;
                staticGPIODictionary[tempKey] = this;
            }
            else
            {
                if (staticGPIODictionary.ContainsKey(tempKey))
                {
                    Log.Warn("Attempted to create duplicate {0} strobe", privateParameter);
                }
                else
                {
                    // The new instance has no node yet, so the caller must call SetNode on the
                    // returned object.
                    staticGPIODictionary[tempKey] = new GPIOCore(driver);
                    staticGPIODictionary[tempKey].privateParameter = tempKey;
                }
            }
            return staticGPIODictionary[tempKey];
        }

        public async Task<bool> Init()
        {
            return await Task.FromResult(driver.IsInitialized());
        }

        public void SetNode(NodeParam param)
        {
            this.nodeParam = param;
        }

        [MethodMark]
        unsafe public void InitializeInput()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &strobeBuffer[0])
                {
                    strobeBuffer[0] = 1;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)GPIOCore.TRI_shift, 1);
                }
            }
        }

        [MethodMark]
        unsafe public void InitializeOutput()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &strobeBuffer[0])
                {
                    strobeBuffer[0] = 0;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)GPIOCore.TRI_shift, 1);
                }
            }
        }

        [MethodMark]
        unsafe public UInt32 ReadData()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &strobeBuffer[0])
                {
                    // Reads four bytes from the data register; the word is returned before the
                    // lock is released, so another call cannot overwrite it first.
                    driver.Read(nodeParam, 0x0, pBuffer, (ulong)GPIOCore.DATA_shift, 1 * 4);
                }
                return strobeBuffer[0];
            }
        }

        [MethodMark]
        unsafe public void SetBit()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &strobeBuffer[0])
                {
                    strobeBuffer[0] = 1;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)GPIOCore.DATA_shift, 1);
                }
            }
        }

        [MethodMark]
        unsafe public void ResetBit()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &strobeBuffer[0])
                {
                    strobeBuffer[0] = 0;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)GPIOCore.DATA_shift, 1);
                }
            }
        }

        /// <summary>
        /// Выполняет полный цикл сброса (выставить в 1 и выдержать 5мс, потом выставить в 0)
        /// </summary>
        /// <param name="isActiveHigh">Сброс (выставление нуля данных) осуществляется высоким сигналом</param>
        [MethodMark]
        public void SetReset(bool isActiveHigh)
        {
            // Active high pulses 1 then 0 and active low pulses 0 then 1, so the line ends at its
            // inactive level. Task.Delay(5).Wait() blocks the caller about 5 ms, and each write
            // locks separately, so other calls on this instance can interleave mid-pulse.
            if (isActiveHigh)
            {
                this.SetBit();
                Task.Delay(5).Wait();
                this.ResetBit();
                Log.Trace(String.Format("Active High SetReset in {0} addr  {1:X2}", privateParameter, nodeParam._offset));
            }
            else
            {
                this.ResetBit();
                Task.Delay(5).Wait();
                this.SetBit();

                Log.Trace(String.Format("Active Low SetReset in {0} addr  {1:X2}", privateParameter, nodeParam._offset));
            }

        }
    }
}
