/*
 * Drives one AXI DMA channel through its register block. Reset pulses the reset bit and waits for
 * it to clear. InitAndStart resets, loads the first descriptor address, starts the engine, enables
 * completion and error interrupts and loads the last descriptor address. Restart repeats the start
 * using the addresses InitAndStart stored. Every register access goes through the single pinned
 * element of registerBuffer under synchroRoot, and all three methods return at once when the
 * XDMAmock environment variable is exactly "1"; an unset variable counts as "0".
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
    public class AxiDMACore : ICoreSelector, IArtifact
    {


        #region Register Offsets X axi_dma
        private const uint XAXIDMA_CR_OFFSET = 0;  /**< Channel control */
        private const uint XAXIDMA_SR_OFFSET = 4;  /**< Status */
        private const uint XAXIDMA_CDESC_OFFSET = 8;  /**< Current descriptor pointer */
        private const uint XAXIDMA_TDESC_OFFSET = 16; /**< Tail descriptor pointer */
        #endregion

        #region register masks X axi_dma
        private const uint XAXIDMA_CR_RESET_MASK = 4; /**< Reset DMA engine */
        private const uint XAXIDMA_CR_RUNSTOP_MASK = 1; /**< Start/stop DMA engine */
        private const uint XAXIDMA_HALTED_MASK = 1;  /**< DMA channel halted */

        private const uint XAXIDMA_IRQ_IOC_MASK = (1 << 12); /**< Completion intr */
        private const uint XAXIDMA_IRQ_ERROR_MASK = (1 << 14); /**< Error interrupt */
        private const uint XAXIDMA_CR_CYCLIC_MASK = (1 << 4);
        #endregion

        private Wrapper.IDriverWrapper driver;
        private Task<bool> initTask;
        private DriverUtils.NodeParam nodeParam;
        private object synchroRoot;
        private ulong[] registerBuffer;
        private UInt64 first_addr;
        private UInt64 last_addr;

        public string Bus => "m_axi_lite";

        public string CoreName => "*level_1_dma";

        private Logger Log { get; }

        /// <summary>
        /// Blocks on the constructor's Init task, which completes synchronously with the driver
        /// state at construction.
        /// </summary>
        public bool IsInited => initTask.GetAwaiter().GetResult();

        public string Type => "ipcores";

        public string ID => "axidma";

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public AxiDMACore(IDriverWrapper driverWrapper)
        {
            Log = LogManager.GetCurrentClassLogger();
            driver = driverWrapper;
            registerBuffer = new ulong[1];
            synchroRoot = new object();
            initTask = Init();
        }

        public async Task<bool> Init()
        {
            return await Task.FromResult<bool>(driver.IsInitialized());
        }

        public void SetNode(DriverUtils.NodeParam param)
        {
            nodeParam = param;
        }

        [MethodMark()]
        public unsafe void Reset()
        {
            if ((Environment.GetEnvironmentVariable("XDMAmock") ?? "0").Equals("1"))
                return;

            lock (synchroRoot)
            {
                fixed (ulong* LPointer = &registerBuffer[0])
                {
                    driver.Read(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    ulong _ = registerBuffer[0];

                    registerBuffer[0] = XAXIDMA_CR_RESET_MASK;

                    // Writing only the reset mask leaves every other control bit zero.
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    // Polls until the engine clears the reset bit, or stops early if the driver
                    // becomes uninitialised.
                    while ((registerBuffer[0] & XAXIDMA_CR_RESET_MASK) != 0 && driver.IsInitialized() == true)
                        driver.Read(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);
                }
            }
        }

        [MethodMark()]
        public unsafe void InitAndStart(UInt64 first_desc_addr, UInt64 last_desc_addr)
        {
            if ((Environment.GetEnvironmentVariable("XDMAmock") ?? "0").Equals("1"))
                return;

            // Saved for Restart.
            first_addr = first_desc_addr;
            last_addr = last_desc_addr;

            Reset();

            lock (synchroRoot)
            {
                fixed (ulong* LPointer = &registerBuffer[0])
                {
                    //Передаем первый адрес
                    registerBuffer[0] = first_desc_addr;
                    // Descriptor pointers are written as 8 bytes to carry the full 64-bit address.
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CDESC_OFFSET, 8);

                    //Выключаем Halt
                    registerBuffer[0] = XAXIDMA_CR_RUNSTOP_MASK;
                    // Writing RUNSTOP alone clears the other control bits. The interrupt enables
                    // are added afterwards by read-modify-write, which keeps RUNSTOP set.
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    //Проверяем Halt
                    driver.Read(nodeParam, 0, LPointer, XAXIDMA_SR_OFFSET, 4);
                    // Waits until SR bit 0, the halted flag, reads 0.
                    while ((registerBuffer[0] & XAXIDMA_HALTED_MASK) != 0)
                        driver.Read(nodeParam, 0, LPointer, XAXIDMA_SR_OFFSET, 4);

                    // Enable completion and error interrupts

                    driver.Read(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    UInt64 tmp = registerBuffer[0];
                    // ORs bit 12 (0x1000) and bit 14 (0x4000) into the current control value.
                    registerBuffer[0] = tmp | XAXIDMA_IRQ_IOC_MASK | XAXIDMA_IRQ_ERROR_MASK;

                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    //Передаем последний адрес
                    registerBuffer[0] = last_desc_addr;
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_TDESC_OFFSET, 8);
                }
            }
        }

        [MethodMark()]
        public unsafe void Restart()
        {
            if ((Environment.GetEnvironmentVariable("XDMAmock") ?? "0").Equals("1"))
                return;

            lock (synchroRoot)
            {
                fixed (ulong* LPointer = &registerBuffer[0])
                {
                    //Сбрасываем флаги прерываний
                    registerBuffer[0] = XAXIDMA_IRQ_IOC_MASK | (1 << 13) | XAXIDMA_IRQ_ERROR_MASK;
                    // The value written to SR is 0x1000 | 0x2000 | 0x4000 = 0x7000: the two named
                    // interrupt bits plus bit 13.
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_SR_OFFSET, 8);

                    //Передаем первый адрес
                    registerBuffer[0] = first_addr;
                    // Uses the addresses stored by the last InitAndStart; before any such call
                    // both are 0.
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CDESC_OFFSET, 8);

                    //Выключаем Halt
                    driver.Read(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);
                    // Read-modify-write keeps the interrupt enables set by InitAndStart while
                    // raising RUNSTOP.
                    registerBuffer[0] |= XAXIDMA_CR_RUNSTOP_MASK;
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_CR_OFFSET, 4);

                    //Передаем последний адрес
                    registerBuffer[0] = last_addr;
                    driver.Write(nodeParam, 0, LPointer, XAXIDMA_TDESC_OFFSET, 8);

                    //Проверяем Halt
                    driver.Read(nodeParam, 0, LPointer, XAXIDMA_SR_OFFSET, 4);
                    // Unlike InitAndStart, the tail address is written before this halted check.
                    while ((registerBuffer[0] & XAXIDMA_HALTED_MASK) != 0)
                        driver.Read(nodeParam, 0, LPointer, XAXIDMA_SR_OFFSET, 4); 
                }
            }
        }
    }
}
