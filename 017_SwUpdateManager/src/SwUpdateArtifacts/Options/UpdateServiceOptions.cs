/*
 * Holds the locally installed version, bound from the Settings section and compared with the
 * server's active version.
 */
using System;

namespace SwUpdateManager.SwUpdateArtifacts.Options 
{
    public class UpdateServiceOptions
    {
        public string Version { get; set; }
    }
}
