/*
 * Handles the *WAI command by setting the server's wait state to Active and straight back to Idle,
 * then reporting success. GetValue answers with an empty string.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    public sealed class WAI : IScpiArtifact
    {
        private static readonly WAI source = new WAI();
        private ScpiAttribute attributes;
        private WAI()
        {
            attributes = new ScpiAttribute(this.ID, this.ID, ScpiAttribute.ScpiAttributeMode.QRY_ONLY, true, false);
        }
        public static WAI Source { get { return source; } }
        public string Type => "scpi";

        public string ID => "*WAI";

        public string Parameter => "";
        public ScpiAttribute Attributes => attributes;

        public event EventHandler OnArtifactEvent;

        public Task<string> GetValue()
        {
            return Task.FromResult("");
        }
        /// <summary>
        /// The method contains no await, so it runs synchronously and returns a completed task.
        /// </summary>
        public async Task<bool> SetValue(String strValue, CancellationToken token)
        {
            // Both assignments happen in one uninterrupted step, so after SetValue returns, the
            // shared state is always Idle.
            Server.WAI = Server.Wait_State.Active;
            // The server runs requests one after another, so nothing earlier is still pending.
            Server.WAI = Server.Wait_State.Idle;
            return true;
        }
    }
}
