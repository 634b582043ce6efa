/*
 * Rebuilds a circular arc from an AssemblyCut. The cut's left X and top-left Y become the centre,
 * its X length becomes the radius, and its Y length becomes the distance from the centre to the
 * chord. The start and end angles and the chord's width and rise are all derived from those
 * values.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;
using System;

namespace FendeVio.Services.Processing
{
    [ComVisible(true), Guid("492ED145-6756-43DD-8796-5011F672F9C3"), ClassInterface(ClassInterfaceType.None)]
    public class ArcCut : IArcCut
    {
        public ArcCut()
        {
        }

        public ArcCut(AssemblyCut cut)
        {
            SetFromCut(cut);
        }

        public void SetFromCut(AssemblyCut cut)
        {
            this.CenterX = cut.LeftX;
            this.CenterY = cut.TopLeftY;
            this.Radius = cut.LengthX;
            // A zero radius returns early so the division below never runs, and the angles keep
            // their previous values (zero on a fresh instance).
            if (this.Radius == 0)
            {
                return;
            }
            // For example, radius 10 and LengthY 5 give a ratio of 0.5, a start angle of π/6 and
            // an end angle of 5π/6. That makes Height 5 and Width about 17.32. A ratio outside
            // -1..1 makes Math.Asin return NaN.
            var normalized = cut.LengthY / this.Radius;
            this.StartAngle = Math.Asin(normalized);
            this.EndAngle = Math.PI - StartAngle;
        }

        public double Radius { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        public double EndAngle { get; set; }

        public double StartAngle { get; set; }

        public double CenterToChordDeltaY
        {
            get { return this.Radius * Math.Sin(this.StartAngle); }
        }

        public double Height
        {
            get { return this.Radius - this.Radius * Math.Sin(this.StartAngle); }
        }

        public double Width
        {
            get { return this.Radius * Math.Cos(this.StartAngle) * 2; }
        }
    }
}
