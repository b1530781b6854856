using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    /// <summary>
    /// *OPC sets the operation-complete command state, and *OPC? waits for the query state to
    /// return to Idle.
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
            // Marks the query pending before waiting, so the loop below has a state to watch.
            Server.OQS = Server.Operation_Complete_Query_State.Active;
            await Task.Run(()=>
            {
                // Spins on a pool thread until Server.OQS becomes Idle; nothing here changes it,
                // and there is no timeout or cancellation.
                do
                {
                } while (Server.OQS != Server.Operation_Complete_Query_State.Idle);
                return;
            });
            // "1" is returned only once the wait ends.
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
