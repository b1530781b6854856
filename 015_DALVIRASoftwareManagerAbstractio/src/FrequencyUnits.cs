/*
 * Frequency unit choices whose descriptions are the unit symbols shown and matched as text.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum FrequencyUnits
    {
        [Description("GHz")]
        GHz,
        [Description("MHz")]
        MHz,
        [Description("kHz")]
        kHz,
        [Description("Hz")]
        Hz,
    }
}
