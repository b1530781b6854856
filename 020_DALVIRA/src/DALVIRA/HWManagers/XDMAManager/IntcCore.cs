/*
 * Wraps an interrupt controller core. InitIntc clears and programs its registers, SetMask enables
 * and acknowledges lines, GetPending reads the pending word, and MonitorChannel routes a driver
 * IRQ channel to IntcEvent subscribers. Every register access moves two bytes through the
 * one-element maskBuffer at the node given by SetNode, which must be set first. synchroRoot
 * serializes use of that buffer.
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
    public class IntcCore : ICoreSelector, IArtifact
    {

        public string Bus => "m_axi_lite";

        public string CoreName => "*_intc_*";

        private Logger Log { get; }

        private IDriverWrapper driver;

        private Task<bool> initTask;

        private NodeParam nodeParam;

        private object synchroRoot;

        public IntcCore.IRqDelegate irq_handlers;

        public event EventHandler OnArtifactEvent;

        private ushort[] maskBuffer;

        /// <summary>
        /// Blocks on initTask, set once in the constructor from Init, so it reflects the driver
        /// state at construction.
        /// </summary>
        public bool IsInited => this.initTask.GetAwaiter().GetResult();

        public string Type => "ipcores";

        public string ID => "intc";

        public string Parameter => "";

        private const uint ISR_Reg = 0x0;
        private const uint IPR_Reg = 0x4;
        private const uint IER_Reg = 0x8;
        private const uint IAR_Reg = 0xC;
        private const uint SIE_Reg = 0x10;
        private const uint CIE_Reg = 0x14;
        private const uint IVR_Reg = 0x18;
        private const uint MER_Reg = 0x1C;
        private const uint IMR_Reg = 0x20;
        private const uint IVAR_Reg = 0x100;
        public IntcCore(IDriverWrapper driverWrapper)
        {
            this.Log = NLog.LogManager.GetCurrentClassLogger();
            this.driver = driverWrapper;
            this.maskBuffer = new ushort[1];
            this.synchroRoot = new object();
            this.initTask = this.Init();
        }

        public async Task<bool> Init()
        {
            return await Task.FromResult(driver.IsInitialized());
        }

        public void SetNode(NodeParam param)
        {
            this.nodeParam = param;
        }

        /// <summary>
        /// IrqSignal raises this with no arguments, so a handler added through SubscribeIRq cannot
        /// tell which channel fired.
        /// </summary>
        public event Action IntcEvent;/// <summary>
                                      /// Подписка на ИРК контроллера, биты устанавливаются как в HwFlags
                                      /// </summary>
                                      /// <param name="channel"></param>

        [MethodMark]
        public void MonitorChannel(byte channel)
        {
            lock (this.synchroRoot)
            {
                // The driver is given IrqSignal for this channel, and IrqSignal relays each call
                // to IntcEvent.
                driver.WatchIrqEvent(channel, IrqSignal);
            }
        }

        [MethodMark]
        public void SubscribeIRq(Action func)
        {
            this.IntcEvent += func;
        }

        public void IrqSignal(object sender, EventArgs args)
        {
            Log.Trace("IRQ");
            Log.Debug("Словили прерывание в Intc");
            this.IntcEvent?.Invoke();
        }

        [MethodMark]
        unsafe public void InitIntc()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &this.maskBuffer[0])
                {
                    // All 16 lines are first acknowledged with 0xFFFF to IAR. Then 0 is written to
                    // IER, offset 0x0, IPR, SIE, CIE, IVR, MER and IMR in turn.
                    maskBuffer[0] = 0xFFFF;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IAR_Reg, 2);
                    maskBuffer[0] = 0;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IER_Reg, 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)0x0, 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IPR_Reg, 2);

                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.SIE_Reg, 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.CIE_Reg, 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IVR_Reg , 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.MER_Reg , 2);
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IMR_Reg , 2);

                    // The byte cast leaves 3 unchanged; MER gets it only after every other
                    // register has been zeroed.
                    maskBuffer[0] = (byte)0x00000003;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.MER_Reg, 2);
                }
            }
        }

        [MethodMark]
        unsafe public void SetMask(UInt16 mask)
        {
            lock (synchroRoot)
            {
                maskBuffer[0]= mask;
                fixed (void* pBuffer = &maskBuffer[0])
                {
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IER_Reg, 2);
                }
            }
            // Runs after the lock is released, with one IAR write per set bit: mask 0x0005
            // acknowledges 0x0001 and then 0x0004. Bits that are clear in the mask are not
            // acknowledged.
            for(ushort i=0;i<16;i++)
            {
                if((((mask>>i)&0x1)!= 0))
                {
                    ClearIRq(i);
                }
            }
        }
        [MethodMark]
        unsafe public uint GetPending()
        {
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &this.maskBuffer[0])
                {
                    driver.Read(nodeParam, 0x0, pBuffer, (ulong)IntcCore.IPR_Reg, 2);
                }
                // Only two bytes are read, so the returned uint never has bits above 15.
                return maskBuffer[0];
            }
        }

        [MethodMark]
        unsafe public void ClearIRq(UInt16 bit)
        {
            // The shift is done in int and truncated to 16 bits, so bit values 16 to 31 give a
            // mask of 0.
            UInt16 mask = (UInt16)(1 << bit);
            lock (synchroRoot)
            {
                fixed (void* pBuffer = &this.maskBuffer[0])
                {
                    maskBuffer[0] = mask;
                    driver.Write(nodeParam, 0x0, pBuffer, (ulong)IAR_Reg, 2);
                }
            }
        }

        public delegate void IRqDelegate();
    }
}
