// Stand-in for VectorDraw Professional: only the members this tree calls. Entities hold their
// geometry and text; nothing is rendered.
using System;
using System.Collections.Generic;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdFigures
{
    public class vdLine : vdFigure
    {
        public vdLine()
        {
        }

        public vdLine(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdLine(vdDocument document, gPoint startPoint, gPoint endPoint)
            : this(document)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public gPoint StartPoint { get; set; } = new gPoint();
        public gPoint EndPoint { get; set; } = new gPoint();

        public override void Transformby(Matrix matrix)
        {
            StartPoint = matrix.Transform(StartPoint);
            EndPoint = matrix.Transform(EndPoint);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            yield return StartPoint;
            yield return EndPoint;
        }
    }

    /// <summary>Fill of a closed figure.</summary>
    public class vdHatchProperties
    {
        public vdHatchProperties()
        {
        }

        public vdHatchProperties(VdConstFill fillMode)
        {
            FillMode = fillMode;
        }

        public VdConstFill FillMode { get; set; }
        public vdColor FillColor { get; set; } = new vdColor();
    }

    public class vdPolyline : vdFigure
    {
        public vdPolyline()
        {
        }

        public vdPolyline(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdPolyline(vdDocument document, gPoints points)
            : this(document)
        {
            VertexList = points;
        }

        public gPoints VertexList { get; set; } = new gPoints();
        public vdHatchProperties HatchProperties { get; set; }

        public override void Transformby(Matrix matrix)
        {
            for (int i = 0; i < VertexList.Count; i++)
                VertexList[i] = matrix.Transform(VertexList[i]);
        }

        protected override IEnumerable<gPoint> GetPoints() => VertexList;
    }

    public class vdCircle : vdFigure
    {
        public vdCircle()
        {
        }

        public vdCircle(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdCircle(vdDocument document, gPoint center, double radius)
            : this(document)
        {
            Center = center;
            Radius = radius;
        }

        public gPoint Center { get; set; } = new gPoint();
        public double Radius { get; set; }
        public vdHatchProperties HatchProperties { get; set; }

        public override void Transformby(Matrix matrix)
        {
            var edge = matrix.Transform(new gPoint(Center.x + Radius, Center.y, Center.z));
            Center = matrix.Transform(Center);
            Radius = Center.Distance2D(edge);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            yield return new gPoint(Center.x - Radius, Center.y - Radius);
            yield return new gPoint(Center.x + Radius, Center.y + Radius);
        }
    }

    /// <summary>An arc, counter-clockwise from StartAngle to EndAngle (radians).</summary>
    public class vdArc : vdFigure
    {
        public vdArc()
        {
        }

        public vdArc(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdArc(vdDocument document, gPoint center, double radius, double startAngle, double endAngle)
            : this(document)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public gPoint Center { get; set; } = new gPoint();
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }

        /// <summary>Points along the arc, its ends included.</summary>
        public gPoints GetSamplePoints(int segments, double unused)
        {
            var points = new gPoints();
            var end = EndAngle < StartAngle ? EndAngle + 2 * Math.PI : EndAngle;
            var count = Math.Max(1, segments);
            for (int i = 0; i <= count; i++)
            {
                var angle = StartAngle + (end - StartAngle) * i / count;
                points.Add(new gPoint(Center.x + Radius * Math.Cos(angle), Center.y + Radius * Math.Sin(angle), Center.z));
            }
            return points;
        }

        /// <summary>
        /// In this stub StartAngle and EndAngle are never changed, so a rotating or mirroring
        /// matrix moves the centre and rescales the radius but does not turn the arc; VectorDraw
        /// turns the arc with the matrix.
        /// </summary>
        public override void Transformby(Matrix matrix)
        {
            var edge = matrix.Transform(new gPoint(Center.x + Radius, Center.y, Center.z));
            Center = matrix.Transform(Center);
            Radius = Center.Distance2D(edge);
        }

        protected override IEnumerable<gPoint> GetPoints() => GetSamplePoints(32, 0);
    }

    public class vdText : vdFigure
    {
        public vdText()
        {
        }

        public vdText(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdText(vdDocument document, string text, gPoint insertionPoint, double height)
            : this(document)
        {
            TextString = text;
            InsertionPoint = insertionPoint;
            Height = height;
        }

        public vdText(vdDocument document, string text, gPoint insertionPoint, double height, VdConstHorJust horJustify, VdConstVerJust verJustify, vdTextstyle style)
            : this(document, text, insertionPoint, height)
        {
            HorJustify = horJustify;
            VerJustify = verJustify;
            Style = style;
        }

        public string TextString { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public double Height { get; set; } = 1.0;
        public double Rotation { get; set; }
        public VdConstHorJust HorJustify { get; set; }
        public VdConstVerJust VerJustify { get; set; }
        public vdTextstyle Style { get; set; }

        /// <summary>About the width of the text at its height.</summary>
        public override void Transformby(Matrix matrix)
        {
            // Rotation is not updated here, so a rotating matrix moves the insertion point and
            // rescales the height but leaves the text unturned, unlike VectorDraw.
            var top = matrix.Transform(new gPoint(InsertionPoint.x, InsertionPoint.y + Height, InsertionPoint.z));
            InsertionPoint = matrix.Transform(InsertionPoint);
            Height = InsertionPoint.Distance2D(top);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            // The extents are only an estimate, 0.8 times the height per character with Rotation
            // left out: 5 characters at height 2 give a width of 8. VectorDraw measures the glyphs
            // of the text style's font instead.
            var width = (TextString ?? string.Empty).Length * Height * 0.8;
            yield return InsertionPoint;
            yield return new gPoint(InsertionPoint.x + width, InsertionPoint.y + Height);
        }
    }

    /// <summary>Multi-line text; "\P" breaks a paragraph.</summary>
    public class vdMText : vdFigure
    {
        public vdMText()
        {
        }

        public vdMText(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdMText(vdDocument document, string text, gPoint insertionPoint, double height)
            : this(document)
        {
            TextString = text;
            InsertionPoint = insertionPoint;
            Height = height;
        }

        public string TextString { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public double Height { get; set; } = 1.0;
        public double BoxWidth { get; set; }
        public double Rotation { get; set; }
        public VdConstHorJust HorJustify { get; set; }
        public VdConstVerJust VerJustify { get; set; }
        public vdTextstyle Style { get; set; }

        public override void Transformby(Matrix matrix)
        {
            var top = matrix.Transform(new gPoint(InsertionPoint.x, InsertionPoint.y + Height, InsertionPoint.z));
            InsertionPoint = matrix.Transform(InsertionPoint);
            Height = InsertionPoint.Distance2D(top);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            // The box is also estimated: the widest paragraph at 0.8 times the height per
            // character, or BoxWidth if that is larger, and 1.5 times the height per paragraph
            // downward. Three paragraphs at height 2 reach 9 below the insertion point. VectorDraw
            // lays the text out with its font and also wraps lines at BoxWidth.
            var lines = (TextString ?? string.Empty).Split(new[] { "\\P" }, StringSplitOptions.None);
            var width = BoxWidth;
            foreach (var line in lines)
                width = Math.Max(width, line.Length * Height * 0.8);
            yield return InsertionPoint;
            yield return new gPoint(InsertionPoint.x + width, InsertionPoint.y - lines.Length * Height * 1.5);
        }
    }

    /// <summary>A tag whose value each insert of its block carries.</summary>
    public class vdAttribDef : vdFigure
    {
        public vdAttribDef()
        {
        }

        public vdAttribDef(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public string TagString { get; set; }
        public string ValueString { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();
        public double Height { get; set; } = 1.0;
        public VdConstHorJust HorJustify { get; set; }
        public VdConstVerJust VerJustify { get; set; }

        public override void Transformby(Matrix matrix)
        {
            var top = matrix.Transform(new gPoint(InsertionPoint.x, InsertionPoint.y + Height, InsertionPoint.z));
            InsertionPoint = matrix.Transform(InsertionPoint);
            Height = InsertionPoint.Distance2D(top);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            yield return InsertionPoint;
        }
    }

    /// <summary>A placed block, with the values of its attributes.</summary>
    public class vdInsert : vdFigure
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public vdInsert()
        {
        }

        public vdInsert(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
        }

        public vdInsert(vdDocument document, vdBlock block, gPoint insertionPoint, double rotation, double xScale, double yScale, double zScale)
            : this(document)
        {
            Block = block;
            InsertionPoint = insertionPoint;
            Rotation = rotation;
            Xscale = xScale;
            Yscale = yScale;
            Zscale = zScale;
        }

        public vdBlock Block { get; set; }
        public gPoint InsertionPoint { get; set; } = new gPoint();

        /// <summary>A copy of the insert (same block, same attribute values) for a document.</summary>
        public object Clone(vdDocument document)
        {
            var copy = new vdInsert(document, Block, new gPoint(InsertionPoint), Rotation, Xscale, Yscale, Zscale)
            {
                Layer = Layer,
                PenColor = PenColor,
                LineType = LineType,
                Label = Label
            };
            foreach (var attribute in attributes)
                copy.attributes[attribute.Key] = attribute.Value;
            return copy;
        }

        public void Dispose()
        {
            Block = null;
            attributes.Clear();
        }
        public double Rotation { get; set; }
        public double Xscale { get; set; } = 1.0;
        public double Yscale { get; set; } = 1.0;
        public double Zscale { get; set; } = 1.0;

        /// <summary>Gives the insert one attribute per attribute definition of its block, with the definition's value.</summary>
        public void CreateDefaultAttributes()
        {
            if (Block == null)
                return;
            foreach (var figure in Block.Entities)
            {
                if (figure is vdAttribDef definition && definition.TagString != null && !attributes.ContainsKey(definition.TagString))
                    attributes[definition.TagString] = definition.ValueString;
            }
        }

        /// <summary>Sets the value of the attribute with this tag; false when the insert has no such attribute.</summary>
        public bool SetAttribValue(string tag, string value)
        {
            if (tag == null || !attributes.ContainsKey(tag))
                return false;
            attributes[tag] = value;
            return true;
        }

        public override void Transformby(Matrix matrix)
        {
            // Only the scale factors follow the matrix; Rotation is left as it was, so a rotating
            // matrix does not turn the insert as it would in VectorDraw.
            var unit = matrix.Transform(new gPoint(InsertionPoint.x + 1, InsertionPoint.y, InsertionPoint.z));
            InsertionPoint = matrix.Transform(InsertionPoint);
            var scale = InsertionPoint.Distance2D(unit);
            Xscale *= scale;
            Yscale *= scale;
            Zscale *= scale;
        }

        /// <summary>The block's extents, scaled and moved to the insertion point (rotation left out).</summary>
        public override Box BoundingBox
        {
            get
            {
                var box = new Box();
                var blockBox = Block?.BoundingBox();
                if (blockBox == null || blockBox.IsEmpty)
                    return box;
                box.AddPoint(new gPoint(InsertionPoint.x + blockBox.Left * Xscale, InsertionPoint.y + blockBox.Bottom * Yscale));
                box.AddPoint(new gPoint(InsertionPoint.x + blockBox.Right * Xscale, InsertionPoint.y + blockBox.Top * Yscale));
                return box;
            }
        }
    }

    /// <summary>A dimension between two points, its line at LinePosition.</summary>
    public class vdDimension : vdFigure
    {
        public vdDimension()
        {
        }

        public vdDimension(vdDocument document)
        {
            SetUnRegisterDocument(document);
            setDocumentDefaults();
            Style = document?.ActiveDimStyle;
        }

        public VdConstDimType dimType { get; set; }
        public gPoint DefPoint1 { get; set; } = new gPoint();
        public gPoint DefPoint2 { get; set; } = new gPoint();
        public gPoint LinePosition { get; set; } = new gPoint();
        public gPoint TextPosition { get; set; } = new gPoint();
        public bool UsingDefaultTextPosition { get; set; } = true;
        public double Rotation { get; set; }
        public string dimText { get; set; }
        public VdConstDimTextVerJust TextVerJust { get; set; }
        public VdConstDimTextMovement TextMovement { get; set; }
        public bool ExtLineVisible { get; set; } = true;
        public vdDimstyle Style { get; set; }

        /// <summary>The measured length: between the points when aligned, along Rotation when rotated.</summary>
        public double DimLength
        {
            get
            {
                if (dimType == VdConstDimType.vdDimTypeAligned)
                    return DefPoint1.Distance2D(DefPoint2);
                return Math.Abs((DefPoint2.x - DefPoint1.x) * Math.Cos(Rotation) + (DefPoint2.y - DefPoint1.y) * Math.Sin(Rotation));
            }
        }

        public override void Transformby(Matrix matrix)
        {
            DefPoint1 = matrix.Transform(DefPoint1);
            DefPoint2 = matrix.Transform(DefPoint2);
            LinePosition = matrix.Transform(LinePosition);
            TextPosition = matrix.Transform(TextPosition);
        }

        protected override IEnumerable<gPoint> GetPoints()
        {
            yield return DefPoint1;
            yield return DefPoint2;
            yield return LinePosition;
        }
    }

    /// <summary>The picture an image entity shows.</summary>
    public class vdImageDef : vdBaseObject
    {
        public string Name { get; set; }
        public string FileName { get; set; }
    }

    public class vdImage : vdFigure
    {
        public vdImageDef ImageDefinition { get; set; }
    }
}
