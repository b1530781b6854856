/*
 * Singleton SCPI artifact for *ESR that holds the event status register in a static byte. The
 * server ORs error bits into it, and a read returns the value and then clears it.
 */
using DALVIRA.SoftwareManager.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    public sealed class ESR : IScpiArtifact
    {
        #region Singleton
        private static readonly ESR source;
        static ESR()
        {
            source = new ESR();
            Esr = 0x00;
        }

        private ESR()
        {
            attributes = new ScpiAttribute(ID, ID, ScpiAttribute.ScpiAttributeMode.Read);
        }

        public static ESR Source => source;
        #endregion

        public string Type => "scpi";

        public string ID => "*ESR";

        public string Parameter => "";

        public ScpiAttribute Attributes => attributes;

        private ScpiAttribute attributes;

        public event System.EventHandler OnArtifactEvent;

        public static byte Esr = 0x00;

        public Task<string> GetValue()
        {
            // Read-and-clear: the value is captured before the reset, so a register of 32 is
            // returned once and the next read gives 0.
            var tmp = Esr.ToString();
            Esr = 0x00;
            return Task.FromResult(tmp);
        }

        public Task<bool> SetValue(string strValue, CancellationToken token)
        {
            // A failed parse leaves Esr at 0, because byte.TryParse writes 0 on failure.
            if(byte.TryParse(strValue, out Esr))
                return Task.FromResult(true);
            else
                return Task.FromResult(false);
        }
    }
}
