/*
 * Exposes a 4096-byte configuration ROM region as an artifact that reads it through the driver
 * wrapper whenever it is requested. Init runs the private initialization once and keeps its task,
 * so later Init calls and IsInited share the same result. The read buffer is allocated only when
 * the driver reports itself initialized. SetNode has to supply the node before CompressedData is
 * read, because every read passes that node to the driver.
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

    public class ConfRomCore : IArtifact, ICoreSelector
    {
       
        public const String IP_CORE_NAME = "conf_rom";
        public const String ARTEFACT_ID = "confrom";

        public String Type => "ipcores";
        public String ID => ARTEFACT_ID;
        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        private const Int32 confRomSize = 4096;
        private Logger Log { get; }

        private Byte[] compressedData;

        private NodeParam nodeParam;
        private IDriverWrapper driver;
        public string Bus => "m_axi_lite";

        public string CoreName => IP_CORE_NAME;

        public void SetNode(NodeParam param)
        {
            nodeParam = param;
        }

        /// <summary>
        /// StartNew with an async lambda yields a nested task; awaiting it once unwraps the inner
        /// Task&lt;bool&gt;, which is stored here and awaited by every later Init call.
        /// </summary>
        Task<bool> initTask;
        public async Task<bool> Init()
        {
            if (initTask == null)
                initTask = await Task.Factory.StartNew(async () => { return await privateInit(); });
            
            return await initTask;
        }

        public async Task<bool> privateInit()
        {
            bool bResult = false;
            // When the driver is not ready, the buffer stays null and the result is false, so
            // CompressedData later returns null.
            if (driver.IsInitialized())
            {
                compressedData = new Byte[confRomSize];
                bResult = true;
            }
            return await Task.FromResult(bResult);
        }

        public ConfRomCore(IDriverWrapper driverWrapper)
        {
            Log = LogManager.GetCurrentClassLogger();
            driver = driverWrapper;
            compressedData = null;
            Log.Trace("ctor complete");
            initTask = null;
        }

        public Byte[] CompressedData
        {
            [MethodMark]
            get
            {
                // Before a successful Init there is no buffer, so callers get null and the driver
                // is not touched.
                if (compressedData == null)
                    return compressedData;
                unsafe
                {
                    // Pinning stops the array from moving while the driver fills it through the
                    // raw pointer.
                    fixed (void* dataPtr = compressedData)
                    {
                        // Reads all 4096 bytes from offset 0 of the node. A nonzero status is only
                        // logged, and the buffer is returned either way.
                        if (driver.Read(nodeParam, 0, dataPtr, 0, confRomSize)!=0)
                            Log.Error("An error occurred during confrom reading");
                    }
                }

                return compressedData;
            }
        }

        /// <summary>
        /// Blocks the caller until initialization finishes, and starts it first if Init was never
        /// called.
        /// </summary>
        public bool IsInited => Init().GetAwaiter().GetResult();
    }
}
