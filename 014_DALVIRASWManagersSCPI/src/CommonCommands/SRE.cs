/*
 * Keeps the *SRE service request enable mask in a public static byte, which STB reads when it sets
 * bit 6 of the status byte. SetValue stores a parsed byte and GetValue returns it in decimal.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    public sealed class SRE : IScpiArtifact
    {
        static private readonly SRE source = new SRE();
        private ScpiAttribute attributes;
        public static byte Sre;
        private SRE()
        {
            attributes = new ScpiAttribute(this.ID, this.ID, ScpiAttribute.ScpiAttributeMode.QRY_ONLY, true, false);
            // Clears the mask once, when the single instance is created.
            Sre = 0;
        }
        public static SRE Source { get { return source; } }
        public String Type => "scpi";
        public String ID => "*SRE";
        public String Parameter => "";
        public ScpiAttribute Attributes => attributes;
        public event EventHandler OnArtifactEvent;

        public Task<string> GetValue()
        {
            return Task.FromResult(Sre.ToString());
        }
        public Task<bool> SetValue(String strValue, CancellationToken token)
        {
            // TryParse sets Sre to 0 when parsing fails, so rejected input such as "300" or "abc"
            // also clears the mask.
            if (Byte.TryParse(strValue, out Sre))
            {
                return  Task.FromResult(true);
            }
            else return Task.FromResult(false);
        }
    }
}
