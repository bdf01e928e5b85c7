/*
 * Names the two title placements, Left and Top.
 */
namespace Jalvorix.IxroNor.Agent.View.Controls.Handy.Data.Enum;

public enum TitlePlacementType
{
    Left,
    Top,
}
