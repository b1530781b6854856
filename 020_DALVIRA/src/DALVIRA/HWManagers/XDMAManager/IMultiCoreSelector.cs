using DALVIRA.Abstraction;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;

namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Описывается контракт для доступа к ресурсам ПЛИС для объекта IpCoreManager
    /// </summary>
    internal interface IMultiCoreSelector: ICoreSelector
    {
        /// <summary>
        /// Создает экземпляр этого же обекта, под параметр
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        internal IMultiCoreSelector CreateInstance(string param);
    }
}
