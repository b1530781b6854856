/*
 * Numbers ten view positions 0 to 9, with Solo as the zero default and Disabled last.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum ViewPosition
    {
        Solo = 0,
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4,
        LeftTop = 5,
        LeftBottom = 6,
        RightTop = 7,
        RightBottom = 8,
        Disabled = 9
    }
}
