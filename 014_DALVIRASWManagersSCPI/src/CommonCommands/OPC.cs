using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    /// <summary>
    /// *OPC sets the operation-complete command state, and *OPC? answers 1 once the operations
    /// before it have completed.
    /// </summary>
    public sealed class OPC : IScpiArtifact
    {
        private static readonly OPC source = new OPC();
        private ScpiAttribute attributes;
        private OPC()
        {
            attributes = new ScpiAttribute(this.ID, this.ID, ScpiAttribute.ScpiAttributeMode.QRY_ONLY, true, false);
        }
        public static OPC Source { get { return source; } }
        public string Type => "scpi";

        public string ID => "*OPC";

        public string Parameter => "";
        public ScpiAttribute Attributes => attributes;
        public event EventHandler OnArtifactEvent;

        public async Task<string> GetValue()
        {
            Server.OQS = Server.Operation_Complete_Query_State.Active;
            // The server runs requests one after another, so every earlier operation has
            // completed once this query runs.
            Server.OQS = Server.Operation_Complete_Query_State.Idle;
            return "1";

        }
        public Task<bool> SetValue(String strValue, CancellationToken token)
        {
            // Only flags the command as active and reports success at once; completion is tracked
            // through Server.OCS.
            Server.OCS = Server.Operation_Complete_Command_State.Active;
            return Task.FromResult(true);
        }

    }
}
