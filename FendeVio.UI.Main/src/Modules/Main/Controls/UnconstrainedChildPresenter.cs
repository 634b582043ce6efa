/*
 * Lets one child size itself as if it had unlimited room, then centers it in whatever space the
 * parent gives. The child keeps its natural size and is neither squeezed nor stretched.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.Controls
{
    public class UnconstrainedChildPresenter : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            if (Child == null) return new Size();

            // measure as if infinite space is available
            var infiniteConstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
            Child.Measure(infiniteConstraint);
            return Child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Child == null) return arrangeSize;

            // center horizontally and vertically

            var desiredSize = Child.DesiredSize;
            // If the child is larger than the arranged area, the offsets go negative. For example,
            // a 200-wide child in 150 lands at x = -25 and spills over evenly on both sides.
            var xOffset = (arrangeSize.Width - desiredSize.Width) / 2;
            var yOffset = (arrangeSize.Height - desiredSize.Height) / 2;
            Child.Arrange(new Rect(xOffset, yOffset, desiredSize.Width, desiredSize.Height));
            return arrangeSize;
        }
    }
}
