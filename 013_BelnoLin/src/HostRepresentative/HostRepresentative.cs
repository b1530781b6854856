namespace BelnoLin.HostRepresentative
{
    /// <summary>
    /// The host's side of the DDR layout: places the three configuration regions one after
    /// another behind the 64-byte image header, each aligned to 64 bytes (an AXI DMA descriptor's
    /// alignment), so an offset in the image is its address less DDR_Emulator.BASE_ADDRESS.
    /// </summary>
    public class HostRepresentative
    {
        public const ulong HeaderSize = 64;

        static ulong Align(ulong size) => (size + 63) / 64 * 64;

        /// <summary>
        /// Returns {descriptor shift, size, analog point shift, size, digital point shift, size},
        /// the layout DDR_Emulator.Reconfig takes.
        /// </summary>
        public ulong[] DDR_Configurator(ulong descriptorBytes, ulong analogBytes, ulong digitalBytes)
        {
            ulong dmaSize = Align(descriptorBytes), analogSize = Align(analogBytes), digitalSize = Align(digitalBytes);
            return new[] { HeaderSize, dmaSize, HeaderSize + dmaSize, analogSize, HeaderSize + dmaSize + analogSize, digitalSize };
        }
    }
}
