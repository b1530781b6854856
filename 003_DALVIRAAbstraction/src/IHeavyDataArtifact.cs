namespace DALVIRA.Abstraction
{
    /// <summary>
    /// This interface inherits from <see cref="IExtendedArtifact"/> 
    /// and provides additional properties.
    /// Since a manager can process or transform data consuming a lot of time and memory
    /// (e.g. a parser or an OS) an artifact may qualify itself with this interface.
    /// </summary>
    public interface IHeavyDataArtifact : IExtendedArtifact, IArtifact
    {
        /// <summary>
        /// The synchronization timeout
        /// </summary>
        int SyncronizationTimeout { get; set; }

        /// <summary>
        /// Whether the data flow is enabled
        /// </summary>
        bool DataFlowEnabled { get; set; }
    }
}
