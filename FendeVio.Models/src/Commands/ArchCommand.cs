/*
 * Records an arch on an elevation: a radius, start, end and mid points given as (x, y) tuples, an
 * arch type, and whether the head runs continuous. Both constructors stamp the command name that
 * the base class compares in equality.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Commands
{
    public class ArchCommand : ElevationCommand
    {
        public const string CommandName = "ArchCommand";

        public ArchCommand()
        {
            // The base prefix is needed because the local constant of the same name hides the
            // inherited property.
            base.CommandName = CommandName;
        }

        public ArchCommand(double radius, Tuple<double, double> startPoint, Tuple<double, double> endPoint, Tuple<double, double> midPoint, ArchType archType, bool headRunsContinuous)
        {
            base.CommandName = CommandName;
            Radius = radius;
            StartPoint = startPoint;
            EndPoint = endPoint;
            MidPoint = midPoint;
            ArchType = archType;
            HeadRunsContinuous = headRunsContinuous;
        }

        public double Radius { get; set; }
        public Tuple<double, double> StartPoint { get; set; }
        public Tuple<double, double> EndPoint { get; set; }
        public Tuple<double, double> MidPoint { get; set; }
        public ArchType ArchType { get; set; }
        public bool HeadRunsContinuous { get; set; }
    }
}
