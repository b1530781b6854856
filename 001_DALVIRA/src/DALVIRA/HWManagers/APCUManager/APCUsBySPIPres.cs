using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using System;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Plug-in component of type "apcu" with ID "APCUsBySPIPres". It adds no commands of its own,
    /// so all behaviour comes from APCUsBySPI.
    /// </summary>
    public class APCUsBySPIPres : APCUsBySPI, IArtifact
    {
        /// <summary>
        /// Тип артефакта
        /// </summary>
        public string Type => "apcu";
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public string ID => "APCUsBySPIPres";
        /// <summary>
        /// Параметр конфигурации
        /// </summary>
        public string Parameter => "";
        /// <summary>
        /// Событие артефакта
        /// </summary>
        public event EventHandler OnArtifactEvent;
        /// <summary>
        /// Добавления делегата для обработки события артефакта
        /// </summary>
        /// <param name="_Delegate"></param>
        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate) { }
    }
}
