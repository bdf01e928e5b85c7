/*
 * A Canvas that reports a desired size big enough to hold its positioned children, so the
 * containers around it can size or scroll to fit them.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls
{
  public class CanvasAutoSize : Canvas
  {
    protected override Size MeasureOverride(Size constraint)
    {
      // The base pass measures every child, so each DesiredSize is current before it is read
      // below.
      base.MeasureOverride(constraint);

      // A child's right edge is its Left plus its desired width, and an unset (NaN) Left counts as
      // 0; Left 10 and width 50 give 60, and no children give 0.
      var max_width = InternalChildren.OfType<UIElement>().Select(i => i.DesiredSize.Width + (double.IsNaN((double)i.GetValue(LeftProperty)) ? 0 : (double)i.GetValue(LeftProperty))).DefaultIfEmpty(0).Max();
      var max_height = InternalChildren.OfType<UIElement>().Select(i => i.DesiredSize.Height + (double.IsNaN((double)i.GetValue(TopProperty)) ? 0 : (double)i.GetValue(TopProperty))).DefaultIfEmpty(0).Max();

      return new Size(max_width, max_height);
    }
  }
}
