/*
 * Gives byte-level read and write access to a DDR4 memory core on the m_axi bus through an
 * IDriverWrapper. SetNode must be called before Read, Write or GetBA, because each of them uses
 * the stored NodeParam. All three take the same lock, so their calls run one at a time. The
 * initialization state comes from the driver when the object is constructed.
 */
using System;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager.ipCores
{
    public class DDR : ICoreSelector
    {
        private readonly IDriverWrapper driver;
        private Task<bool> initTask;
        private NodeParam nodeParam;
        private readonly object synchroRoot;
        private byte[] dataBuffer;

        public string Bus { get { return XdmaBus.M_AXI; } }

        public string CoreName { get { return "*ddr4_2"; } }

        private Logger Log { get; }

        /// <summary>
        /// Blocks on the task started in the constructor. Init completes synchronously, so this
        /// returns the driver state captured at construction, not a new check.
        /// </summary>
        public bool IsInited { get { return initTask.GetAwaiter().GetResult(); } }
        public string Type { get { return "ipcores"; } }
        public string ID { get { return "ddr4_2"; } }
        public string Parameter { get { return ""; } }
        public event EventHandler OnArtifactEvent;

        public DDR(IDriverWrapper driverWrapper)
        {
            this.Log = LogManager.GetCurrentClassLogger();

            this.driver = driverWrapper;
            dataBuffer = new byte[0];

            synchroRoot = new object();

            initTask = Init();
        }

        public async Task<bool> Init()
        {
            return await Task<bool>.FromResult(driver.IsInitialized());
        }

        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }

        [MethodMark]
        public uint GetBA()
        {
            lock (synchroRoot)
            {
                return (uint)nodeParam._offset;
            }
        }

        [MethodMark]
        public unsafe void Write(byte[] w_data, uint addr)
        {
            lock (synchroRoot)
            {
                dataBuffer = w_data;
                // Pins the caller's array so the driver gets a stable pointer. An empty array
                // throws IndexOutOfRangeException at &dataBuffer[0].
                fixed (void* bufPtr = &dataBuffer[0])
                {
                    driver.Write(nodeParam, (ulong)0x0, bufPtr, (uint)addr, w_data.Length);
                }
            }
        }

        [MethodMark]
        public unsafe byte[] Read(uint addr, uint length)
        {
            lock (synchroRoot)
            {
                // A new array is allocated on each call, so a later read never reuses an array
                // that was already returned. A length of zero throws at &dataBuffer[0].
                dataBuffer = new byte[length];
                fixed (void* bufPtr = &dataBuffer[0])
                {
                    driver.Read(nodeParam, (ulong)0x0, bufPtr, (uint)addr, (int)length);
                }
                return dataBuffer;
            }
        }
    }
}
