namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Holds all information of the software; served as the artifact info/system.
    /// </summary>
    public class SwInfo : IArtifact
    {
        public string Type => "info";
        public string ID => "system";
        public string Parameter => "";
        public event System.EventHandler OnArtifactEvent;

        /// <summary>
        /// The Manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// The short name
        /// </summary>
        public string SwShortName { get; set; }

        /// <summary>
        /// The full name
        /// </summary>
        public string SwFullName { get; set; }

        /// <summary>
        /// The release version
        /// </summary>
        public string SwVersion { get; set; }

        /// <summary>
        /// The device type, e.g. AUTOSAR 4.3.1
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// The UUID
        /// </summary>
        public string ProductNumber { get; set; }

        /// <summary>
        /// The release date
        /// </summary>
        public string SwDate { get; set; }
    }
}
