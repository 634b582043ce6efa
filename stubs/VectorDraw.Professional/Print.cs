// Stand-in for VectorDraw Professional: only the members this tree calls. The printer settings are
// kept and the paper computed from them; nothing is sent to a printer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdObjects
{
    /// <summary>Margins in hundredths of an inch.</summary>
    public class MARGINS
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }

    /// <summary>Paper millimetres (Numerator) to drawing units (Denumerator).</summary>
    public class PrintScale
    {
        public double Numerator { get; set; } = 1.0;
        public double Denumerator { get; set; } = 1.0;
    }

    public class vdPrint : vdBaseObject
    {
        /// <summary>Paper sizes by name, in hundredths of an inch (portrait).</summary>
        private static readonly Dictionary<string, Size> PaperSizes = new Dictionary<string, Size>(StringComparer.OrdinalIgnoreCase)
        {
            { "Letter", new Size(850, 1100) },
            { "Legal", new Size(850, 1400) },
            { "Tabloid", new Size(1100, 1700) },
            { "Ledger", new Size(1100, 1700) },
            { "11x17", new Size(1100, 1700) },
            { "ANSI C", new Size(1700, 2200) },
            { "ANSI D", new Size(2200, 3400) },
            { "ARCH C", new Size(1800, 2400) },
            { "ARCH D", new Size(2400, 3600) },
            { "ARCH E", new Size(3600, 4800) },
            { "A4", new Size(827, 1169) },
            { "A3", new Size(1169, 1654) }
        };

        private vdLayout layout;

        public string PrinterName { get; set; } = string.Empty;
        public string PaperName { get; private set; } = "Letter";
        public bool LandScape { get; set; }
        public vdRender.ColorDisplay ColorPalette { get; set; }
        public PrintScale PrintScale { get; set; } = new PrintScale();
        public MARGINS margins { get; set; } = new MARGINS();
        public MARGINS Hardmargins { get; } = new MARGINS();
        public Box PrintWindow { get; set; } = new Box();

        /// <summary>Picks a paper by name; an unknown name keeps Letter.</summary>
        public bool SelectPaper(string paperName)
        {
            if (paperName != null && PaperSizes.ContainsKey(paperName))
            {
                PaperName = paperName;
                return true;
            }
            PaperName = "Letter";
            return false;
        }

        private Size Paper
        {
            get
            {
                var size = PaperSizes[PaperName];
                return LandScape ? new Size(size.Height, size.Width) : size;
            }
        }

        /// <summary>The paper in hundredths of an inch, less the hard margins.</summary>
        public RectangleF PrintablePaperHInch()
        {
            var paper = Paper;
            return new RectangleF(Hardmargins.Left, Hardmargins.Top,
                paper.Width - Hardmargins.Left - Hardmargins.Right,
                paper.Height - Hardmargins.Top - Hardmargins.Bottom);
        }

        /// <summary>The printable paper in drawing units at the print scale, its lower left at the origin.</summary>
        public Box PrintablePaperDU()
        {
            var paper = PrintablePaperHInch();
            var ratio = PrintScale.Denumerator / PrintScale.Numerator;
            var width = paper.Width * 0.254 * ratio;
            var height = paper.Height * 0.254 * ratio;
            return new Box(new gPoint(0, 0), new gPoint(width, height));
        }

        public void SetLayout(vdLayout layout) => this.layout = layout;

        public void Update()
        {
        }

        public void PrintExtents()
        {
        }

        public void PrintOutPage()
        {
        }

        public void DialogPreview()
        {
        }

        public void InitializePreviewFormProperties(bool showCopies, bool showPrinter, bool showQuality, bool showColors, bool showBackgroundColor)
        {
        }

        /// <summary>A print document for the chosen printer and paper.</summary>
        public PrintDocument UpdatePrinterFromProperties()
        {
            var printDocument = new PrintDocument();
            if (!string.IsNullOrEmpty(PrinterName))
                printDocument.PrinterSettings.PrinterName = PrinterName;
            printDocument.DefaultPageSettings.Landscape = LandScape;
            return printDocument;
        }

        public void UpdatePropertiesFromPrinter(PrintDocument printDocument)
        {
            if (printDocument == null)
                return;
            PrinterName = printDocument.PrinterSettings.PrinterName;
            LandScape = printDocument.DefaultPageSettings.Landscape;
        }
    }
}
