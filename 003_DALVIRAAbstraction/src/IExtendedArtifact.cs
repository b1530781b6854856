using System;

namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Artifacts may contain shadow memory information.
    /// If supported, the manager can use this information and 
    /// prepare or keep allocated memory blocks used for inter-process 
    /// communication.
    /// </summary>
    public interface IExtendedArtifact : IArtifact
    {
        /// <summary>
        /// The overall shared memory size to be allocated
        /// </summary>
        int ShMemorySize { get; set; }

        /// <summary>
        /// The number of blocks to be created in the shadow memory.
        /// The memory size will be divided by this value.
        /// </summary>
        int ShBlockCount { get; set; }

        /// <summary>
        /// If the artifact is reset by the user the manager may free or flush allocated
        /// memory resources.
        /// </summary>
        event EventHandler ArtefactReset;
    }
}
