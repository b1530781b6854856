using System;
using System.Collections.Generic;
using DALVIRA.Abstraction;

namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// Базовый тип для источников данных.
    /// Источник данных формирует набор параметров. 
    /// Изменение параметров приемника влекут к изменению списка параметров
    /// и отправке соответствующего события.
    /// </summary>
    public interface IDataSource : IArtifact
    {
        ICollection<IHardwareProperty> Properties { get; }
        //доступ к статистике источника (статус, ошибки обработки данных)
        ICollection<IArtifact> InternalArtifacts { get; }
        #region Управление ресурсами-----<
        /// <summary>
        /// The three reset calls form a sequence that is called in order: Pre, Reset, Post.
        /// </summary>
        void PreResetUserData();
        void ResetUserData();
        void PostResetUserData();
        #endregion>-----
        #region Статусы источника данных----<

        #region События сброса--<

        /// <summary>
        /// Reset events report its start, completion, or interruption; listeners should expect
        /// either ResetComplete or ResetInterupted.
        /// </summary>
        event System.EventHandler PreResetOperation;
        event System.EventHandler ResetComplete;
        event System.EventHandler ResetInterupted;
        #endregion>--
        #endregion>----
        //авто-инициализация. Синхронная операция.
        bool Init();
        //старт и остановка устройства. Синхронные операции.
        void Start();
        /// <summary>
        /// Init, Start and Stop are synchronous; callers block until the device finishes.
        /// </summary>
        void Stop();
    }//IDataSource
}
