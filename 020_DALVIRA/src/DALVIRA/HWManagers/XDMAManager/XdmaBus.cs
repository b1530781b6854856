namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Bus names matched against each core's Bus property. The strings must match the names the
    /// board reports.
    /// </summary>
    public static class XdmaBus
    {
        /// <summary>
        /// Шина порта 
        /// </summary>
        public const string M_AXI_LITE = "m_axi_lite";
        /// <summary>
        /// Шина памяти
        /// </summary>
        public const string M_AXI = "m_axi";
    }
}
