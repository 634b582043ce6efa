/*
 * Extension methods on vdPrint that compute the printable area inside the margins and set equal
 * margins on all sides. GetPrintableArea works in drawing units and GetPrintableAreaHInches works
 * in hundredths of an inch. SetTotalMargin writes the margins that both of them read.
 */
using System;
using System.Drawing;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;

namespace FendeVio.App.Views.ShopDrawings
{
    public static class vdPrintExtensions
    {
        //For calculating the printable area
        const double HINCH_TO_MM = 25.4 / 100;

        public static Box GetPrintableArea(this vdPrint printer)
        {
            Box paperBox = printer.PrintablePaperDU();
            // The ratio converts paper millimetres to drawing units. With a 25.4:100 scale, a
            // margin of 50 hundredths is 12.7 mm, and 12.7 × 100/25.4 gives 50 drawing units.
            var ratio = printer.PrintScale.Denumerator / printer.PrintScale.Numerator;

            double left = paperBox.Left + printer.margins.Left * HINCH_TO_MM * ratio;
            double right = paperBox.Right - printer.margins.Right * HINCH_TO_MM * ratio;
            // Y grows upward in drawing units, so top is lowered and bottom raised; the
            // hundredths-inch version below does the opposite because its Y grows downward.
            double top = paperBox.Top - printer.margins.Top * HINCH_TO_MM * ratio;
            double bottom = paperBox.Bottom + printer.margins.Bottom * HINCH_TO_MM * ratio;

            return new Box(new gPoint(left, bottom), new gPoint(right, top));
        }

        public static Box GetPrintableAreaHInches(this vdPrint printer)
        {
            RectangleF paperRect = printer.PrintablePaperHInch();
            var left = paperRect.Left + printer.margins.Left;
            var right = paperRect.Right - printer.margins.Right;
            var top = paperRect.Top + printer.margins.Top;
            var bottom = paperRect.Bottom - printer.margins.Bottom;
            return new Box(new gPoint(left, top), new gPoint(right, bottom));
        }

        public static void SetTotalMargin(this vdPrint printer, double margin)
        {
            // Inches become hundredths, truncated, then each side's hard margin is subtracted and
            // the result is floored at 0. Example: 0.5 inch with a hard left margin of 20 gives a
            // left margin of 50 - 20 = 30.
            var totalMargin = (int)(margin * 100);
            var hard = printer.Hardmargins;
            var margins = printer.margins;
            margins.Right = Math.Max(totalMargin - hard.Right, 0);
            margins.Left = Math.Max(totalMargin - hard.Left, 0);
            margins.Top = Math.Max(totalMargin - hard.Top, 0);
            margins.Bottom = Math.Max(totalMargin - hard.Bottom, 0);
        }
    }
}
