using DALVIRA.Abstraction;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Описывается контракт для доступа к ресурсам ПЛИС для объекта IpCoreManager
    /// </summary>
    internal interface ICoreSelector: IArtifact
    {
        /// <summary>
        /// Шина VLNV
        /// </summary>
        public string Bus { get; }
        /// <summary>
        /// Наименование ядра VLNV
        /// </summary>
        public string CoreName { get; }

        /// <summary>
        /// Параметры доступа к трансиверу, запись драйвера
        /// </summary>
        /// <param name="param"></param>
        public void SetNode(NodeParam param);
        /// <summary>
        /// Проверка состояния драйвера
        /// </summary>
        /// <returns></returns>
        public Task<bool> Init();
        /// <summary>
        /// Состояние инициализации объекта
        /// </summary>
        public bool IsInited { get; }

    }
}
