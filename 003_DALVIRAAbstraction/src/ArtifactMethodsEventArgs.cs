/*
 * Carries the artifact whose methods a RequestArtifactMethods handler returns.
 */
using System;

namespace DALVIRA.Abstraction
{
    public class ArtifactMethodsEventArgs : EventArgs
    {
        /// <summary>
        /// The artifact
        /// </summary>
        public IArtifact Artifact { get; set; }
    }
}
