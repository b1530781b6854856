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
    /// Base for the interrupt status and acknowledge cores: two consecutive 32-bit registers at
    /// offset 0.
    /// </summary>
    public abstract class IntrCore
    {
        /// <summary>
        /// Массив буффер для чтения данных
        /// </summary>
        protected UInt32[] intrBuf = new UInt32[2];
        /// <summary>
        /// Соответствует ядру на шине AXI
        /// </summary>
        protected NodeParam nodeParam;
        /// <summary>
        /// Драйвер-обертка, используемая для чтения/записи
        /// </summary>
        protected IDriverWrapper driver;
        /// <summary>
        /// Задача инициализации
        /// </summary>
        protected Task<bool> initTask;

        protected Logger Log { get; }

        public IntrCore(IDriverWrapper driverWrapper)
        {
            Log = NLog.LogManager.GetCurrentClassLogger();
            driver = driverWrapper;
            initTask = null;
        }

        /// <summary>
        /// Отправка двух интов в соответствующие регистры coreIntrAck
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        [MethodMark]
        unsafe public void SetIntr(uint p1, uint p2)
        {
            intrBuf[0] = p1;
            intrBuf[1] = p2;
            // Not locked, so concurrent calls on one instance share intrBuf and can interleave.
            fixed (void* pBuffer = intrBuf)
                driver.Write(nodeParam, 0x0, pBuffer, 0x0, 2*4);
        }

        [MethodMark]
        unsafe public void GetIntr(out uint p1, out uint p2)
        {
            fixed (void* pBuffer = intrBuf)
                driver.Read(nodeParam, 0x0, pBuffer, 0x0, 2*4);
            // The values are copied out of the shared buffer right after the read.
            p1 = intrBuf[0];
            p2 = intrBuf[1];
        }
    }
}
