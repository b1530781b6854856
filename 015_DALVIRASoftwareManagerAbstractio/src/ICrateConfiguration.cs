using System.Collections.Generic;
using DALVIRA.Abstraction;

namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// Config should contain custom parameters, measurements views and menu.  
    /// </summary>
    public interface ICrateConfiguration : IArtifact
    {
        event HardwarePropertyRequestEvent OnHardwarePropertyRequest;
        event ManagerRequestEvent OnAsyncArtifactRequired;
        /// <summary>
        /// Pairs of name and value strings.
        /// </summary>
        ICollection<(string,string)> InternalParams { get; }
        #region создание и уничтожение меню-ии->
        IUIMeasurement UI { get; }
        //Набор представлений, строк меню и т.п.
        //выполняющие активирование и дезактивирование ресурсов измерений
        //методы преназначены для синхронного исполнения
        void Activate();
        /// <summary>
        /// Activate and Deactivate are synchronous and must be paired, so measurement resources are
        /// released.
        /// </summary>
        void Deactivate();
        #endregion
    }
}
