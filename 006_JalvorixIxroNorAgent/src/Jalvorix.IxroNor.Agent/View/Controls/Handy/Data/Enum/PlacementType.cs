/*
 * Lists twelve placements, each naming a side first and then an optional alignment along that
 * side.
 */
namespace Jalvorix.IxroNor.Agent.View.Controls.Handy.Data.Enum;

public enum PlacementType
{
    LeftTop,
    Left,
    LeftBottom,
    TopLeft,
    Top,
    TopRight,
    RightTop,
    Right,
    RightBottom,
    BottomLeft,
    Bottom,
    BottomRight
}
