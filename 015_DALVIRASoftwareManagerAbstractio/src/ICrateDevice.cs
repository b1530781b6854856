using System.Collections.Generic;
using DALVIRA.Abstraction;

namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// Main device. Integrates data sources and configurations.
    /// Manages data sources reset;
    /// </summary>
    public interface ICrateDevice
    {
        event ManagerRequestEvent OnAsyncArtifactRequired;
        event HardwarePropertyRequestEvent OnHardwarePropertyRequest;
        event RequestArtifactMethods OnRequestArtifactMethods;
        //Active datasources at current configuration
        ICollection<IDataSource> DataSources { get; }
        //List of available datasource configurations
        ICollection<ICrateConfiguration> AvailableConfigurations { get; }
        //Active configuration
        ICrateConfiguration CurrentConfiguration { get; set; }
        /// <summary>
        /// Supplies the ID source used for the objects this device creates.
        /// </summary>
        void SetUniqueSpource(IUniqueSource uniqueSource);
        void Init();
    }
}
