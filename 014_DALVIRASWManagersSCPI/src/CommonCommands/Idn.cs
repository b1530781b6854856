/*
 * Answers the *IDN query with the device identity, read from another artifact. One shared instance
 * is exposed through Source. Before GetValue runs, a caller must assign GetArkArtifactMethod,
 * which fetches the "info"/"system" artifact whose four members are joined into the reply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    /// <summary>
    /// Fetches an artifact by type, id and parameter; IDN passes "info", "system" and an empty
    /// parameter.
    /// </summary>
    public delegate Task<IArtifact> GetArkArtifact(String type, String id, String param);
    public sealed class IDN : IScpiArtifact
    {
        private static readonly IDN source = new IDN();
        private ScpiAttribute attributes;

        const String _model = "SK4-MAX6";
        const String _hwRev = "1.0.0.0";
        const String _fwRev = "1.0.0.0";
        public GetArkArtifact GetArkArtifactMethod { get; set; }
        public RequestArtifactMethods GetArtifactMethods { get; set; }
        private IDN() 
        {
            attributes = new ScpiAttribute(ID, ID, ScpiAttribute.ScpiAttributeMode.QRY_ONLY, true, false);
        }

        public static IDN Source { get { return source; } }

        public string Type => "scpi";
        public string ID => "*IDN";
        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        public ScpiAttribute Attributes => attributes;

        public Task<string> GetValue()
        {
            return Task.FromResult(this.GetDeviceInfo());
        }

        public Task<bool> SetValue(string strValue, CancellationToken token)
        {
            return null;
        }

        private string GetDeviceInfo()
        {
            // Invoking the delegate throws NullReferenceException if GetArkArtifactMethod was
            // never assigned.
            Task<IArtifact> ark_artifact_val = GetArkArtifactMethod("info", "system", "");
            // Blocks until the fetch finishes, so GetValue hands back an already completed task; a
            // faulted fetch is rethrown here as AggregateException.
            ark_artifact_val.Wait();
            // With dynamic, member lookup happens at run time, so a missing member throws
            // RuntimeBinderException below.
            dynamic ark_artifact = ark_artifact_val.Result;
            
            var v1 = ark_artifact.Manufacturer;
            var v2 = ark_artifact.ProductType;
            var v3 = ark_artifact.ProductNumber;
            var v4 = ark_artifact.SwVersion;

            string val = string.Format("{0}, {1}, {2}, {3}", v1, v2, v3, v4);

            return val;
        }
    }
}
