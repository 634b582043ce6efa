// Stand-in for VectorDraw Professional: only the members this tree calls. The document holds the
// tables and entities a drawing adds; zooming, redrawing and printing do nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdObjects
{
    public delegate void SaveUnknownFileNameEventHandler(object sender, string fileName, out bool success);
    public delegate void GetSaveFileFilterFormatEventHandler(ref string saveFilter);
    public delegate void GenericErrorEventHandler(object sender, string Membername, string errormessage);
    public delegate void IsValidOpenFormatEventHandler(object sender, string extension, ref bool success);
    public delegate void PromptEventHandler(object sender, ref string promptstr);

    /// <summary>A drawing: its tables (layers, line types, styles, blocks), model space and layouts.</summary>
    public class vdDocument
    {
        [Flags]
        public enum OpenFlagsEnum
        {
            None = 0,
            OF_FORCE_HATCH_FILL = 1,
            OF_FORCE_LINEWEIGHT = 2,
            Opensilentnoerror = 4,
            Opennohide = 8,
            FlagVectorDrawObjectsClipBoundary = 16,
            FlagGenerateRegenParameter = 32
        }

        public vdDocument()
        {
            New();
        }

        public event SaveUnknownFileNameEventHandler OnSaveUnknownFileName;
        public event GetSaveFileFilterFormatEventHandler OnGetSaveFileFilterFormat;
        public event GenericErrorEventHandler GenericError;
        /// <summary>Asked which extensions open (this engine opens none of its own).</summary>
        public event IsValidOpenFormatEventHandler OnIsValidOpenFormat;
        public event PromptEventHandler OnPrompt;
        public event vdFigure.FigureMouseEventHandler OnFigureMouseOver;

        public vdLayout Model { get; private set; }
        public vdLayouts LayOuts { get; private set; }
        public vdLayers Layers { get; private set; }
        public vdLineTypes LineTypes { get; private set; }
        public vdTextstyles TextStyles { get; private set; }
        public vdDimstyles DimStyles { get; private set; }
        public vdBlocks Blocks { get; private set; }
        public vdSelections Selections { get; private set; }

        public vdLayer ActiveLayer { get; set; }
        public vdDimstyle ActiveDimStyle { get; set; }
        public vdColor ActivePenColor { get; set; }
        public VdConstHorJust ActiveTextHorJustify { get; set; }

        private vdLayout activeLayOut;

        /// <summary>The layout shown: model space unless a paper layout was made active.</summary>
        public vdLayout ActiveLayOut
        {
            get => activeLayOut ?? Model;
            set => activeLayOut = value;
        }

        public vdFileProperties FileProperties { get; } = new vdFileProperties();
        public vdRenderGlobalProperties GlobalRenderProperties { get; } = new vdRenderGlobalProperties();
        public vdCommandAction CommandAction { get; private set; }
        public vdUndoHistory UndoHistory { get; } = new vdUndoHistory();
        public vdFreezeActionsStack FreezeActionsStack { get; } = new vdFreezeActionsStack();
        public vdMeterProgress MeterProgress { get; } = new vdMeterProgress();
        public OpenFlagsEnum Openflags { get; set; }
        public OsnapMode osnapMode { get; set; }

        /// <summary>The file format written by SaveAs, e.g. "DXF2007".</summary>
        public string Version { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string SupportPath { get; set; } = string.Empty;
        public bool ShowUCSAxis { get; set; } = true;
        public bool BackupOnSave { get; set; } = true;

        /// <summary>The control the document is shown in, if any.</summary>
        public object ActiveActionControl { get; set; }

        /// <summary>This document (a document holds no parent document here).</summary>
        public vdDocument TopMostDocumet => this;

        public vdDocument Document => this;

        public Matrix World2PixelMatrix { get; } = new Matrix();
        public Matrix Pixel2ViewMatrix { get; } = new Matrix();

        /// <summary>Starts an empty drawing with the standard tables.</summary>
        public void New()
        {
            Model = new vdLayout(this) { Name = "Model" };
            LayOuts = new vdLayouts { Document = this };
            Layers = new vdLayers { Document = this };
            LineTypes = new vdLineTypes { Document = this };
            TextStyles = new vdTextstyles { Document = this };
            DimStyles = new vdDimstyles { Document = this };
            Blocks = new vdBlocks { Document = this };
            Selections = new vdSelections();
            CommandAction = new vdCommandAction(this);
            activeLayOut = null;
            FileName = string.Empty;
            EnsureDefaults();
        }

        /// <summary>Adds the standard layer "0", line types, text and dimension styles when missing.</summary>
        public void EnsureDefaults()
        {
            if (Layers.FindName("0") == null)
                Layers.Add(new vdLayer(this, "0") { PenColor = new vdColor(VdConstColor.vdwWhite) });
            foreach (var name in new[] { "BYBLOCK", "BYLAYER", "SOLID", "DOTTED" })
            {
                if (LineTypes.FindName(name) == null)
                    LineTypes.Add(new vdLineType(this) { Name = name });
            }
            if (TextStyles.FindName("STANDARD") == null)
                TextStyles.Add(new vdTextstyle { Name = "STANDARD", FontFile = "Arial" });
            if (DimStyles.FindName("STANDARD") == null)
                DimStyles.Add(new vdDimstyle { Name = "STANDARD", TextStyle = TextStyles.FindName("STANDARD") });
            if (ActiveLayer == null)
                ActiveLayer = Layers.FindName("0");
            if (ActiveDimStyle == null)
                ActiveDimStyle = DimStyles.FindName("STANDARD");
            if (ActivePenColor == null)
                ActivePenColor = new vdColor(vdColor.ColorType.BYLAYER);
        }

        /// <summary>Empties the drawing.</summary>
        public void ClearAll() => New();

        /// <summary>
        /// Opens a drawing file. This engine reads no format: the drawing starts empty under the
        /// file's name; false with a GenericError when the file does not exist.
        /// </summary>
        public bool Open(string fileName)
        {
            if (!File.Exists(fileName))
            {
                RaiseGenericError("vdDocument.Open", "File not found: " + fileName);
                return false;
            }
            New();
            FileName = fileName;
            return true;
        }

        /// <summary>
        /// Writes the drawing: every format is handed to the OnSaveUnknownFileName handlers (this
        /// engine writes none of its own); false with a GenericError when none writes it.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            string filter = null;
            OnGetSaveFileFilterFormat?.Invoke(ref filter);
            bool success = false;
            var handler = OnSaveUnknownFileName;
            if (handler != null)
                handler(this, fileName, out success);
            if (!success)
            {
                RaiseGenericError("vdDocument.SaveAs", "FileUnsupported File Format");
                return false;
            }
            FileName = fileName;
            return true;
        }

        /// <summary>Saves in the given file version.</summary>
        public bool SaveAs(string fileName, object options, string version)
        {
            if (!string.IsNullOrEmpty(version))
                Version = version;
            return SaveAs(fileName);
        }

        public void RaiseGenericError(string memberName, string errorMessage)
        {
            GenericError?.Invoke(this, memberName, errorMessage);
        }

        /// <summary>Progress of a native conversion (bound by name by the converter).</summary>
        public void RaiseProgressEx(int percent, string jobDescription)
        {
            MeterProgress.SetProgressBarPercent(percent / 100.0);
        }

        /// <summary>Tells the OnFigureMouseOver handlers about an entity under the mouse.</summary>
        public void RaiseFigureMouseOver(vdFigure.FigureMouseEventArgs args) => OnFigureMouseOver?.Invoke(this, args);

        /// <summary>The cursor position in drawing coordinates for a pixel point.</summary>
        public gPoint CursorPosCCS(Point pixel) => new gPoint(pixel.X, pixel.Y);

        public void Invalidate()
        {
        }

        public void Redraw(bool regen)
        {
        }

        public void ZoomExtents()
        {
        }

        public void ZoomAll()
        {
        }

        public void ZoomScale(double factor)
        {
        }

        public void ZoomWindow(gPoint corner1, gPoint corner2)
        {
        }
    }

    /// <summary>Settings of the files a document reads and writes.</summary>
    public class vdFileProperties
    {
        [Flags]
        public enum DWGImportFlags
        {
            None = 0,
            Lineweights = 1,
            MultiLayout = 2,
            SpaceFasterFill = 4
        }

        [Flags]
        public enum PDFExportPropertiesFlags
        {
            None = 0,
            Embedfonts = 1
        }

        public DWGImportFlags ImportDWGFlags { get; set; }
        public PDFExportPropertiesFlags PDFExportProperties { get; set; }
        public string ExternalFileVersion { get; set; } = string.Empty;
    }

    public class vdUndoHistory
    {
        private readonly Stack<bool> enabled = new Stack<bool>();

        public bool Enabled { get; private set; } = true;

        public void PushEnable(bool enable)
        {
            enabled.Push(Enabled);
            Enabled = enable;
        }

        public void PopEnable()
        {
            if (enabled.Count > 0)
                Enabled = enabled.Pop();
        }
    }

    public class vdFreezeActionsStack
    {
        private readonly Stack<bool> frozen = new Stack<bool>();

        public bool Frozen { get; private set; }

        public void Push(bool freeze)
        {
            frozen.Push(Frozen);
            Frozen = freeze;
        }

        public void Pop()
        {
            if (frozen.Count > 0)
                Frozen = frozen.Pop();
        }
    }

    public class vdMeterProgress
    {
        public double Percent { get; private set; }

        public void start(string message, long total)
        {
            Percent = 0;
        }

        public void stop()
        {
            Percent = 1;
        }

        public void SetProgressBarPercent(double percent)
        {
            Percent = percent;
        }
    }
}
