// Stand-in for VectorDraw Professional: only the members this tree calls.
using System.Collections.Generic;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.vdPrimaries
{
    /// <summary>One pen of a plot style table.</summary>
    public class vdPrintStyle
    {
        public double LineWeight { get; set; } = -1;
    }

    public interface IvdPrintStyleTable
    {
        vdPrint Printer { get; }
    }

    /// <summary>The plot styles of a printer.</summary>
    public class vdPrintStyleTable : List<vdPrintStyle>, IvdPrintStyleTable
    {
        public vdPrint Printer { get; set; }
        public bool IsEmpty => Count == 0;
    }
}
