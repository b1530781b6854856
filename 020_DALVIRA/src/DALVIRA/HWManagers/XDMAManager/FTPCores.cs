using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Base for the AXI stream switch cores: holds the register image that is copied to and from
    /// the switch node.
    /// </summary>
    public abstract class FTPRegisterCore
    {
        /// <summary>
        /// Соответствует ядру на шине AXI
        /// </summary>
        protected NodeParam nodeParam;
        /// <summary>
        /// Драйвер-обертка, используемая для чтения/записи
        /// </summary>
        protected IDriverWrapper driver;
        /// <summary>
        /// Логгер для ядра
        /// </summary>
        protected Logger Log { get; }
        /// <summary>
        /// Регистры ядра
        /// </summary>
        protected MIMuxRegister register;
        /// <summary>
        /// Задача инициализации
        /// </summary>
        protected Task<bool> initTask;

        /// <summary>
        /// Нулевая транзакция (с нулевого регистра). В данной реализации не относится к штатному управлению перестраиваемыми мультиплексорами.
        /// </summary>
        [MethodMark]
        internal unsafe void WriteMux(int count = 16)
        {
            // Writes count 32-bit words starting at offset 0x40, the mux select registers; 16
            // words is 64 bytes.
            fixed (void* pBuffer = &register)
                driver.Write(nodeParam, 0x40, pBuffer, 0x40, 4*count);
        }
        /// <summary>
        /// Транзакция на чтение первых 16 регистров мультиплексоров
        /// </summary>
        [MethodMark]
        internal unsafe void ReadMux(int _Count = 16)
        {
            // Always reads 0x40 bytes (16 words) whatever _Count is.
            fixed (void* pBuffer = &register)
                driver.Read(nodeParam, 0x40, pBuffer, 0x40, 0x40);
        }
        /// <summary>
        /// Sets one mux select word in the register image; WriteMux sends it.
        /// </summary>
        [MethodMark]
        internal unsafe void SetMux(int index, uint value)
        {
            register.MIMux[index] = value;
        }
        /// <summary>
        /// Транзакция инициализации
        /// </summary>
        [MethodMark]
        internal unsafe void WriteMuxControl()
        {
            // Control value 2 is written alone as a 4-byte write at offset 0, so it commits the
            // mux settings without resending them.
            register.dwControl = 2;
            fixed (void* pBuffer = &register)
                driver.Write(nodeParam, 0x0, pBuffer, 0x0, 4);
        }

        public FTPRegisterCore(IDriverWrapper driverWrapper)
        {
            Log = NLog.LogManager.GetCurrentClassLogger();
            driver = driverWrapper;
            // A null initTask means Init has not run; IsInited then reports false.
            initTask = null;
        }
    }
    /// <summary>
    /// ФТП трехканальный ядро mux
    /// </summary>
    public class FTPCore : FTPRegisterCore, IArtifact, ICoreSelector
    {
        public string Type => "ipcores";

        public string ID => "ftp";

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public string Bus => "m_axi_lite";

        public string CoreName => "axis_switch_ftp";

        public bool IsInited
        {
            get
            {
                // Blocks until initialization completes.
                if (this.initTask != null) return this.initTask.GetAwaiter().GetResult();
                return false;
            }
        }

        /// <summary>
        /// Left empty, so delegates passed in here are never registered or called.
        /// </summary>
        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate)
        {
        }

        public void SetNode(NodeParam param)
        {
            this.nodeParam=param;
        }

        /// <summary>
        /// Не статическая реализация потокобезопасного паттерна singleton c отложенной инициализацией
        /// </summary>
        public async Task<bool> Init()
        {
            // The null check is not under a lock, so two calls at the same moment can both start
            // privateInit.
            if (initTask == null)
            {
                // StartNew with an async lambda returns a nested task; Unwrap stores the inner
                // Task<bool> at once, so a DSP block's IsInited check waits for it, not false.
                initTask = Task<Task<bool>>.Factory.StartNew(async () =>
                {
                    return await privateInit();
                }).Unwrap();
            }
            return await initTask;
        }

        /// <summary>
        /// Инициализация на регистровом уровне
        /// </summary>
        public async Task<bool> privateInit()
        {
            // With no driver ready, the register image stays unread and initialization reports
            // false.
            if (driver.IsInitialized())
            {
                this.ReadMux();
                return await System.Threading.Tasks.Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }
        public FTPCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log.Trace("ctor complete");
        }
    }
    /// <summary>
    /// ФТП двухканальный обратный ядро mux
    /// </summary>
    public class FTPBackCore : FTPRegisterCore, IArtifact, ICoreSelector
    {
        public string Type => "ipcores";

        public string ID => "ftp_back";

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public string Bus => "m_axi_lite";

        public string CoreName => "axis_switch_ftp_back";

        public bool IsInited
        {
            get
            {
                if (this.initTask != null) return this.initTask.GetAwaiter().GetResult();
                return false;
            }
        }

        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate)
        {
        }

        public void SetNode(NodeParam param)
        {
            this.nodeParam = param;
        }

        /// <summary>
        /// Не статическая реализация потокобезопасного паттерна singleton c отложенной инициализацией
        /// </summary>
        public async Task<bool> Init()
        {
            if (initTask == null)
            {
                // Same lazy init as FTPCore; the null check is not guarded.
                initTask = Task<Task<bool>>.Factory.StartNew(async () =>
                {
                    return await privateInit();
                }).Unwrap();
            }
            return await initTask;
        }

        /// <summary>
        /// Инициализация на регистровом уровне
        /// </summary>
        public async Task<bool> privateInit()
        {
            if (driver.IsInitialized())
            {
                this.ReadMux();
                return await System.Threading.Tasks.Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }
        public FTPBackCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log.Trace("ctor complete");
        }
    }
    /// <summary>
    /// ФТП двухканальный вывода ядро mux
    /// </summary>
    public class FTPOutCore : FTPRegisterCore, IArtifact, ICoreSelector
    {
        public string Type => "ipcores";

        public string ID => "ftp_out";

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public string Bus => "m_axi_lite";

        public string CoreName => "axis_switch_out";

        public bool IsInited
        {
            get
            {
                if (this.initTask != null) return this.initTask.GetAwaiter().GetResult();
                return false;
            }
        }

        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate)
        {
        }

        public void SetNode(NodeParam param)
        {
            this.nodeParam = param;
        }

        /// <summary>
        /// Не статическая реализация потокобезопасного паттерна singleton c отложенной инициализацией
        /// </summary>
        public async Task<bool> Init()
        {
            if (initTask == null)
            {
                // Same lazy init as FTPCore; the null check is not guarded.
                initTask = Task<Task<bool>>.Factory.StartNew(async () =>
                {
                    return await privateInit();
                }).Unwrap();
            }
            return await initTask;
        }

        /// <summary>
        /// Инициализация на регистровом уровне
        /// </summary>
        public async Task<bool> privateInit()
        {
            if (driver.IsInitialized())
            {
                this.ReadMux();
                return await System.Threading.Tasks.Task.FromResult(true);
            }
            return await Task.FromResult(false);
        }
        public FTPOutCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log.Trace("ctor complete");
        }
    }
}
