/*
 * Numbers eight view layouts with fixed values 0 to 7, with Solo as the zero default.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum ViewConfiguration
    {
        Solo = 0,
        DVertical = 1,
        DHorizontal = 2,
        TLeftVertical = 3,
        TRightVertical = 4,
        TTopHorizontal = 5,
        TBottomHorizontal = 6,
        Quadro = 7
    }
}
