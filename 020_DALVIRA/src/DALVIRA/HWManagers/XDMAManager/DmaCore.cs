/*
 * Reads blocks of 32-bit words from the DMA node into a caller's array through the driver wrapper.
 * Init runs initialization once. The lock object exists only after the driver reported itself
 * initialized, so DmaToHost depends on a successful Init. SetNode supplies the node used by every
 * read.
 */
using System;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using NLog;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.XDMAManager.Wrapper;

namespace DALVIRA.HWManagers.XDMAManager
{
	public class DmaCore : IArtifact, ICoreSelector
	{
		public string Type => "ipcores";
		public string ID => "dma";

		public string Parameter => "";

		public event EventHandler OnArtifactEvent;

		private Logger Log { get; }
		private NodeParam nodeParam;
		private IDriverWrapper driver;
		private object syncRoot;
        public string Bus => "m_axi";
        public string CoreName => "_dsp_bram";
        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }
        Task<bool> initTask;
        public async Task<bool> Init()
        {
            if (initTask==null)
                initTask = await Task.Factory.StartNew(async () => { return await privateInit(); });
            return await initTask;
        }

        public DmaCore(IDriverWrapper driverWrapper)
		{
			Log = LogManager.GetCurrentClassLogger();
			driver = driverWrapper;
			Log.Trace("ctor complete");
			initTask = null;
		}

		public async Task<bool> privateInit()
		{
			bool bResult = false;
			if (driver.IsInitialized())
			{
				bResult = true;
				// Until this runs, syncRoot is null.
				syncRoot = new object();
			}
			return await Task.FromResult(bResult);
		}

        /// <summary>
        /// False if Init was never called; otherwise blocks on the init task.
        /// </summary>
        public bool IsInited => initTask?.GetAwaiter().GetResult()??false;

		[MethodMark]
		public unsafe int DmaToHost(ref int[] Data)
		{
			lock (syncRoot)
			{
				// Only logged; the read is still attempted.
				if (!IsInited)
					Log.Error("Driver is not initialised");
				// Data needs at least one element, since element 0 is the one pinned.
				fixed (void* xdmadata_ptr = &Data[0])
				{
					// The byte count is length × 4, so 256 ints read 1024 bytes from offset 0. The
					// driver status is discarded and 0 is always returned.
					driver.Read(nodeParam, 0, xdmadata_ptr, 0, Data.Length * 4);
				}
			}
			return 0;
		}
	}
}
