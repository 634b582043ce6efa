// Stand-in for VectorDraw Professional: only the members this tree calls. A plain object model:
// the objects hold what callers set; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using VectorDraw.Geometry;
using VectorDraw.Geometry.LUnits;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdPrimaries
{
    /// <summary>An object that belongs to a document.</summary>
    public class vdBaseObject
    {
        public vdDocument Document { get; set; }

        public virtual void SetUnRegisterDocument(vdDocument document) => Document = document;

        /// <summary>Takes the document's active layer and pen colour.</summary>
        public virtual void setDocumentDefaults()
        {
        }
    }

    /// <summary>A colour: an index in the standard palette or a system colour.</summary>
    public class vdColor
    {
        /// <summary>How a colour is given: by layer, by block, or itself.</summary>
        public enum ColorType
        {
            DEFAULT = 0,
            BYLAYER = 1,
            vdcByBlock = 2
        }

        public vdColor()
        {
            ColorIndex = -1;
        }

        public vdColor(ColorType colorType)
        {
            ColorIndex = -1;
            Type = colorType;
        }

        public vdColor(Color color)
        {
            SystemColor = color;
            ColorIndex = -1;
        }

        public vdColor(VdConstColor colorIndex)
        {
            ColorIndex = (short)colorIndex;
            SystemColor = FromIndex(ColorIndex);
        }

        public short ColorIndex { get; set; }
        public Color SystemColor { get; set; }
        public ColorType Type { get; set; }

        /// <summary>The colour index of the standard palette (as the drawing file stores it).</summary>
        public short OldColorIndex
        {
            get => ColorIndex;
            set
            {
                ColorIndex = value;
                SystemColor = FromIndex(value);
                ByColorIndex = true;
            }
        }

        public bool ByColorIndex { get; set; }

        public bool ByLayer
        {
            get => Type == ColorType.BYLAYER;
            set => Type = value ? ColorType.BYLAYER : ColorType.DEFAULT;
        }

        /// <summary>Opacity, 0 (clear) to 255.</summary>
        public int AlphaBlending { get; set; } = 255;

        public void FromRGB(int red, int green, int blue)
        {
            SystemColor = Color.FromArgb(red, green, blue);
            ColorIndex = -1;
            ByColorIndex = false;
        }

        public void FromSystemColor(Color color)
        {
            SystemColor = color;
            ColorIndex = -1;
        }

        public int ToInt32() => SystemColor.ToArgb();

        private static Color FromIndex(short index)
        {
            switch (index)
            {
                case 1: return Color.Red;
                case 2: return Color.Yellow;
                case 3: return Color.Lime;
                case 4: return Color.Cyan;
                case 5: return Color.Blue;
                case 6: return Color.Magenta;
                default: return Color.White;
            }
        }
    }

    public class vdLineType : vdBaseObject
    {
        public vdLineType()
        {
        }

        public vdLineType(vdDocument document)
        {
            SetUnRegisterDocument(document);
        }

        public vdLineType(vdDocument document, string name)
        {
            SetUnRegisterDocument(document);
            Name = name;
        }

        public bool IsByLayer() => string.Equals(Name, "BYLAYER", StringComparison.OrdinalIgnoreCase);

        public string Name { get; set; }
        public string Comment { get; set; }
        public LineTypeSegments Segments { get; set; } = new LineTypeSegments();
    }

    /// <summary>One dash, gap or dot of a line type.</summary>
    public class LineTypeSegment
    {
        public LineTypeSegment()
        {
        }

        public LineTypeSegment(double dashLength)
        {
            DashLen = dashLength;
        }

        public double DashLen { get; set; }
    }

    public class LineTypeSegments : List<LineTypeSegment>
    {
        public LineTypeSegments()
        {
        }

        /// <summary>Segments from dash lengths: positive a dash, negative a gap, zero a dot.</summary>
        public LineTypeSegments(double[] dashLengths)
        {
            foreach (var length in dashLengths)
                Add(new LineTypeSegment(length));
            UpdateLength();
        }

        /// <summary>The length of one repeat of the pattern.</summary>
        public double PatternLength { get; private set; }

        public void AddItem(LineTypeSegment segment) => Add(segment);

        public void UpdateLength()
        {
            PatternLength = 0;
            foreach (var segment in this)
                PatternLength += Math.Abs(segment.DashLen);
        }
    }

    public class vdLayer : vdBaseObject
    {
        public vdLayer()
        {
        }

        public vdLayer(vdDocument document)
        {
            SetUnRegisterDocument(document);
        }

        public vdLayer(vdDocument document, string name)
        {
            SetUnRegisterDocument(document);
            Name = name;
        }

        public string Name { get; set; }
        public vdColor PenColor { get; set; } = new vdColor();
        public vdLineType LineType { get; set; }
        public bool On { get; set; } = true;
        public bool Frozen { get; set; }
        public bool Lock { get; set; }
    }

    public class vdTextstyle : vdBaseObject
    {
        public string Name { get; set; }
        public double Height { get; set; }
        public string FontFile { get; set; }
    }

    public class vdDimstyle : vdBaseObject
    {
        public string Name { get; set; }
        public string PostString { get; set; }
        public FractionalTypeEnum FractionalType { get; set; }
        public double ExtLineDist1 { get; set; }
        public double ExtLineDist2 { get; set; }
        public vdColor TextColor { get; set; } = new vdColor();
        public double TextHeight { get; set; } = 0.18;
        public double TextDist { get; set; }
        public LUnitType DimLunit { get; set; } = LUnitType.vdDecimal;
        public int DecimalPrecision { get; set; } = 4;
        public LZeroSuppression DimZin { get; set; }
        public vdTextstyle TextStyle { get; set; }
        public vdColor ExtLineColor { get; set; } = new vdColor();
        public vdBlock ArrowBlock { get; set; }
        public double ArrowSize { get; set; } = 0.18;

        public void Update()
        {
        }
    }

    /// <summary>An entity of a drawing.</summary>
    public abstract class vdFigure : vdBaseObject
    {
        public vdLayer Layer { get; set; }
        public vdColor PenColor { get; set; } = new vdColor();
        public vdLineType LineType { get; set; }
        public string Label { get; set; }
        public string ToolTip { get; set; }
        public bool Deleted { get; set; }

        /// <summary>The extents of the entity.</summary>
        public virtual Box BoundingBox
        {
            get
            {
                var box = new Box();
                foreach (var point in GetPoints())
                    box.AddPoint(point);
                return box;
            }
        }

        /// <summary>The defining points of the entity, for its extents.</summary>
        protected virtual IEnumerable<gPoint> GetPoints()
        {
            yield break;
        }

        public override void setDocumentDefaults()
        {
            if (Document != null)
            {
                Layer = Document.ActiveLayer;
                PenColor = Document.ActivePenColor ?? new vdColor();
                // A new entity draws with its layer's line type.
                LineType = Document.LineTypes?.FindName("BYLAYER");
            }
        }

        /// <summary>Moves, scales or rotates the entity's defining points.</summary>
        public virtual void Transformby(Matrix matrix)
        {
        }

        /// <summary>Draws the entity (nothing here is rendered).</summary>
        public virtual void Draw(vdRender render)
        {
        }

        public void Invalidate()
        {
        }

        public void Update()
        {
        }

        /// <summary>What happened to an entity under the mouse.</summary>
        public class FigureMouseEventArgs : EventArgs
        {
            public enum FigureMouseAction
            {
                MouseMove,
                MouseOver,
                MouseOut,
                ToolTip,
                MouseWheel,
                Dispose,
                ClickOnLink,
                OverLink
            }

            public FigureMouseEventArgs(FigureMouseAction mouseAction, vdFigure entity, vdRender render)
            {
                MouseAction = mouseAction;
                Entity = entity;
                ActionRender = render;
            }

            public FigureMouseAction MouseAction { get; }
            public vdFigure Entity { get; }
            public vdRender ActionRender { get; }

            /// <summary>Set by a handler to stop the default handling.</summary>
            public bool Cancel { get; set; }
        }

        public delegate void FigureMouseEventHandler(object sender, FigureMouseEventArgs args);
    }

    /// <summary>A named group of entities, placed by inserts.</summary>
    public class vdBlock : vdBaseObject
    {
        public vdBlock()
        {
        }

        public vdBlock(vdDocument document)
        {
            SetUnRegisterDocument(document);
        }

        public vdBlock(vdDocument document, string name)
        {
            SetUnRegisterDocument(document);
            Name = name;
        }

        public string Name { get; set; }
        public vdEntities Entities { get; } = new vdEntities();
        public gPoint Origin { get; set; } = new gPoint();

        public Box BoundingBox() => Entities.GetBoundingBox(false, false);
    }

    /// <summary>Model space or a paper-space layout: entities, printer and view.</summary>
    public class vdLayout : vdBaseObject
    {
        public vdLayout()
        {
            Printer = new vdPrint();
        }

        public vdLayout(vdDocument document)
            : this()
        {
            SetUnRegisterDocument(document);
        }

        public vdLayout(vdDocument document, string name)
            : this(document)
        {
            Name = name;
        }

        public override void SetUnRegisterDocument(vdDocument document)
        {
            base.SetUnRegisterDocument(document);
            Printer.SetUnRegisterDocument(document);
        }

        public string Name { get; set; }
        public vdEntities Entities { get; } = new vdEntities();
        public vdPrint Printer { get; set; }
        public Color BkColorEx { get; set; } = Color.Black;
        public bool ShowUCSAxis { get; set; }
        public bool DisableShowPrinterPaper { get; set; }
        public VdConstSpaceMode SpaceMode { get; set; }
        public vdRender.ColorDisplay ColorPalette { get; set; }
        public vdRender Render { get; } = new vdRender();
        public ActionUtility ActionUtility { get; } = new ActionUtility();

        public void ZoomExtents()
        {
        }

        public void ZoomAll()
        {
        }

        /// <summary>The top entity whose extents hold the pixel point; null when none does.</summary>
        public vdFigure GetEntityFromPoint(Point pixel, int aperture, bool isHighlighted)
        {
            var point = new gPoint(pixel.X, pixel.Y);
            for (int i = Entities.Count - 1; i >= 0; i--)
            {
                var box = Entities[i].BoundingBox;
                if (!box.IsEmpty && point.x >= box.Left - aperture && point.x <= box.Right + aperture
                    && point.y >= box.Bottom - aperture && point.y <= box.Top + aperture)
                    return Entities[i];
            }
            return null;
        }
    }

    /// <summary>Interactive picks; with no user at a screen, none is made.</summary>
    public class ActionUtility
    {
        /// <summary>The point the user picks (a gPoint), or null when none is picked.</summary>
        public object getUserPoint() => null;

        /// <summary>The distance the user measures from a point (a double), or null when none is measured.</summary>
        public object getUserDist(gPoint from) => null;
    }
}
