/*
 * Time unit choices; each description is the unit symbol used when looking them up by text.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum TimeUnits
    {
        [Description("s")]
        s,
        [Description("ms")]
        ms,
        [Description("μs")]
        μs,
        [Description("ns")]
        ns
    }
}
