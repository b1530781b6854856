/*
 * Singleton SCPI artifact for *ESE that keeps the event status enable value in one static byte,
 * which every reader shares. GetValue returns the byte as decimal text, and SetValue replaces it
 * from text.
 */
using DALVIRA.SoftwareManager.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    public sealed class ESE : IScpiArtifact
    {
        #region Singleton
        private static readonly ESE sourse;
        static ESE()
        {
            sourse = new ESE();
            Ese = 0x00;
        }

        private ESE()
        {
            attributes = new ScpiAttribute(ID, ID, ScpiAttribute.ScpiAttributeMode.Read);
        }

        public static ESE Sourse => sourse;
        #endregion

        public string Type => "scpi";

        public string ID => "*ESE";

        public string Parameter => "";

        public ScpiAttribute Attributes => attributes;

        private ScpiAttribute attributes;

        public event System.EventHandler OnArtifactEvent;

        public static byte Ese;

        public Task<string> GetValue()
        {
            return Task.FromResult(Ese.ToString());
        }

        public Task<bool> SetValue(string strValue, CancellationToken token)
        {
            // byte.TryParse writes 0 when it fails, so a rejected value such as "300" or "abc"
            // also sets Ese to 0 while returning false.
            if(byte.TryParse(strValue, out Ese))
                return Task.FromResult(true);
            else
                return Task.FromResult(false);
        }
    }
}
