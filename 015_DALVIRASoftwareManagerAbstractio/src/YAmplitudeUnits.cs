/*
 * Lists amplitude units whose Description attributes hold the display text, including the µ sign
 * that also appears in two member names.
 */
using System.ComponentModel;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum YAmplitudeUnits
    {
        [Description("dBm")]
        dBm = 0,
        [Description("dBµV")]
        dBµV = 1,
        [Description("dBµW")]
        dBµW = 2,
        [Description("W")]
        W = 3,
        [Description("V")]
        V = 4,
        [Description("A")]
        A = 5
    }
}
