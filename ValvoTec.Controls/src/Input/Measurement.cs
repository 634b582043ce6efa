/*
 * Holds a number, whether it is metric, its display format and its formatted text.
 */
using System;

namespace ValvoTec.Controls.Input
{
    public class Measurement
    {
        public Boolean IsMetric { get; set; }
        public Double Value { get; set; }
        public String Text { get; set; }
        public String DisplayFormat { get; set; } = "Decimal";
    }
}
