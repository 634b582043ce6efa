/*
 * Describes a rake line by start and end coordinates, a top-or-bottom flag and a list of points.
 * It can format those points into a text string that is kept alongside them.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace FendeVio.Models.Commands
{
    public class NewRakeCommand : ElevationCommand
    {
        public NewRakeCommand()
        {
            CommandName = "NewRakeCommand";
            Points = new List<Tuple<double, double>>();
        }

        public double StartX { get; set; }
        public double EndX { get; set; }
        public double StartY { get; set; }
        public double EndY { get; set; }
        public bool IsTopRake { get; set; } = true;
        public List<Tuple<double, double>> Points { get; set; }
        public string PointCoordString { get; set; }

        /// <summary>
        /// Each coordinate is snapped to the nearest 1/32, with halves rounded away from zero, and
        /// then printed to three decimals. For example, 1.23 × 32 = 39.36 rounds to 39, giving
        /// 1.21875, which prints as 1.219. Each pair is followed by a space, and the numbers use
        /// the current culture.
        /// </summary>
        public void GeneratePointCoordString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var p in Points)
            {
                double x = Math.Round((p.Item1 * 32), MidpointRounding.AwayFromZero) / 32;
                double y = Math.Round((p.Item2 * 32), MidpointRounding.AwayFromZero) / 32;

                sb.Append($"({Math.Round(x, 3)}, {Math.Round(y, 3)}) ");
            }

            this.PointCoordString = sb.ToString();
        }
    }
}
