/*
 * Amplitude unit choices; each member's DescriptionAttribute holds the unit symbol that
 * DescriptionAttribute.GetDescription returns and SetEnumByDescription matches against text.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum AmplitudeUnits
    {
        [Description("dBm")] dBm,
        [Description("dBµV")] dBµV,
        [Description("dBµW")] dBµW,
        [Description("W")] W,
        [Description("mW")] mW,
        [Description("µW")] µW,
        [Description("nW")] nW,
        [Description("pW")] pW,
        [Description("V")] V,
        [Description("mV")] mV,
        [Description("µV")] µV,
        [Description("A")] A,
        [Description("mA")] mA,
        [Description("µA")] µA,
    }
}
