/*
 * Reports the *STB status byte from a stored byte combined with ESR.Esr, ESE.Ese and SRE.Sre.
 * GetValue updates bits 5 and 6 of the stored byte before returning it in decimal. SetValue
 * replaces the stored byte.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.SCPI.CommonCommands
{
    public sealed class STB : IScpiArtifact
    {
        private static readonly STB source = new STB();
        private ScpiAttribute attributes;
        private static Byte Stb;
        private STB()
        {
            attributes = new ScpiAttribute(this.ID, this.ID, ScpiAttribute.ScpiAttributeMode.QRY_ONLY, true, false);
            Stb = 0;
        }
        public static STB Source { get { return source; } }

        public string Type => "scpi";
        public string ID => "*STB";
        public string Parameter => "";
        public ScpiAttribute Attributes => attributes;
        public event EventHandler OnArtifactEvent;

        public Task<string> GetValue()
        {
            // Bit 5 (value 32) follows whether any event bit is enabled; for example, Esr 4 with
            // Ese 6 gives 4, so bit 5 is set.
            if ((ESR.Esr & ESE.Ese) > 0)
            {
                // Bit 5 follows the current events; other bits stay set until SetValue overwrites Stb.
                Stb |= 32;
            }
            else
            {
                Stb = (Byte)(Stb & ~32);
            }
            // Including 64 in the mask makes this true whenever bit 6 is already set, so bit 6
            // stays set until SetValue overwrites Stb; for example, Stb 32 with Sre 32 becomes 96.
            if ((Stb & (SRE.Sre | 64)) > 0)
            {
                Stb |= 64;
            }
            return Task.FromResult(Stb.ToString());
        }
        public Task<bool> SetValue(String strValue, CancellationToken token)
        {
            // A failed parse leaves Stb at 0.
            if (Byte.TryParse(strValue, out Stb))
            {
                return Task.FromResult(true);
            }
            else return Task.FromResult(false);
        }
    }
}
