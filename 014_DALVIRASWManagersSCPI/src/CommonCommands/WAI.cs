using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    /// <summary>
    /// *WAI holds the command's completion until the server's wait state returns to Idle.
    /// </summary>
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
            return null;
        }
        public async Task<bool> SetValue(String strValue, CancellationToken token)
        {
            // Set before waiting, so the loop has an active state to wait on.
            Server.WAI = Server.Wait_State.Active;
            // The token only stops the task from starting; the loop never checks it, so it ends
            // only when Server.WAI becomes Idle.
            await Task.Run(()=>
            {
                do
                {
                } while (Server.WAI != Server.Wait_State.Idle);
                return;
            }, token);
            return true;
        }
    }
}
