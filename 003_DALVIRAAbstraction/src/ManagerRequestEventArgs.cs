using System;

namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Addresses an artifact by the same type, id and parameter parts an artifact exposes, so a
    /// handler can resolve it.
    /// </summary>
    public class ManagerRequestEventArgs : EventArgs
    {
        /// <summary>
        /// The artifact type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The artifact id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The artifact params
        /// </summary>
        public string Parameter { get; set; }
    }
}
