using System;

namespace DALVIRA.Abstraction
{
    /// <summary>
    /// While derived classes can hold any complex type and managers can exchange artifacts with other managers
    /// the global interface needs a homogenous type. Therefore all other artifacts are wrapped
    /// into this class.
    /// The main purpose is to distinguish at runtime different types of artifacts based on the URLs.
    /// </summary>
    public interface IArtifact
    {
        /// <summary>
        /// The type part of the ARC url
        /// </summary>
        string Type { get; }

        /// <summary>
        /// The id part of the ARC url
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The parameter part of the ARC url
        /// </summary>
        string Parameter { get; }

        /// <summary>
        /// While artifacts can be processed asynchronously
        /// pending or complete events can be raised.
        /// </summary>
        event EventHandler OnArtifactEvent;
    }
}
