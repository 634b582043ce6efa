// Stand-in for VectorDraw's DXF reader and writer (vdDXFopen, vdDXFSAVE): only the members this tree
// calls. A plain ASCII DXF (R12 entities) of what the stand-in engine holds: layers, blocks with
// attribute definitions, lines, circles, arcs, texts (multi-line text as one text per line),
// polylines and inserts; a dimension is written as its measured line and text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace vdDXF
{
    public class vdDXFSAVE
    {
        private TextWriter writer;

        /// <summary>Writes the document's model space to a DXF file; false (and a GenericError) when it cannot be written.</summary>
        public bool SaveDXF(vdDocument document, string fileName)
        {
            try
            {
                using (writer = new StreamWriter(fileName, false))
                {
                    Pair(0, "SECTION"); Pair(2, "HEADER");
                    Pair(9, "$ACADVER"); Pair(1, "AC1009");
                    Pair(0, "ENDSEC");

                    Pair(0, "SECTION"); Pair(2, "TABLES");
                    Pair(0, "TABLE"); Pair(2, "LAYER"); Pair(70, document.Layers.Count.ToString(CultureInfo.InvariantCulture));
                    foreach (var layer in document.Layers)
                    {
                        Pair(0, "LAYER"); Pair(2, layer.Name); Pair(70, "0");
                        var color = layer.PenColor != null && layer.PenColor.ColorIndex > 0 ? layer.PenColor.ColorIndex : (short)7;
                        Pair(62, (layer.On ? color : -color).ToString(CultureInfo.InvariantCulture));
                        Pair(6, "CONTINUOUS");
                    }
                    Pair(0, "ENDTAB");
                    Pair(0, "ENDSEC");

                    Pair(0, "SECTION"); Pair(2, "BLOCKS");
                    foreach (var block in document.Blocks)
                    {
                        var hasAttributes = block.Entities.OfType<vdAttribDef>().Any();
                        Pair(0, "BLOCK"); Pair(8, "0"); Pair(2, block.Name); Pair(70, hasAttributes ? "2" : "0");
                        Point(10, block.Origin); Pair(3, block.Name);
                        foreach (var figure in block.Entities)
                            WriteFigure(figure);
                        Pair(0, "ENDBLK"); Pair(8, "0");
                    }
                    Pair(0, "ENDSEC");

                    Pair(0, "SECTION"); Pair(2, "ENTITIES");
                    foreach (var figure in document.Model.Entities)
                        WriteFigure(figure);
                    Pair(0, "ENDSEC");
                    Pair(0, "EOF");
                }
                return true;
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("vdDXFSAVE.SaveDXF", ex.Message);
                return false;
            }
        }

        private void WriteFigure(vdFigure figure)
        {
            switch (figure)
            {
                case vdLine line:
                    Start("LINE", figure); Point(10, line.StartPoint); Point(11, line.EndPoint);
                    break;
                case vdCircle circle:
                    Start("CIRCLE", figure); Point(10, circle.Center); Number(40, circle.Radius);
                    break;
                case vdArc arc:
                    Start("ARC", figure); Point(10, arc.Center); Number(40, arc.Radius);
                    Number(50, arc.StartAngle * 180 / Math.PI); Number(51, arc.EndAngle * 180 / Math.PI);
                    break;
                case vdText text:
                    WriteText(figure, text.TextString, text.InsertionPoint, text.Height, text.Rotation);
                    break;
                case vdMText mText:
                    var lines = (mText.TextString ?? string.Empty).Split(new[] { "\\P" }, StringSplitOptions.None);
                    for (int i = 0; i < lines.Length; i++)
                        WriteText(figure, lines[i], new gPoint(mText.InsertionPoint.x, mText.InsertionPoint.y - i * mText.Height * 1.5, mText.InsertionPoint.z), mText.Height, mText.Rotation);
                    break;
                case vdAttribDef definition:
                    Start("ATTDEF", figure); Point(10, definition.InsertionPoint); Number(40, definition.Height);
                    Pair(1, definition.ValueString ?? string.Empty); Pair(3, definition.TagString ?? string.Empty);
                    Pair(2, definition.TagString ?? string.Empty); Pair(70, "0");
                    break;
                case vdPolyline polyline:
                    Start("POLYLINE", figure); Pair(66, "1"); Point(10, new gPoint()); Pair(70, "0");
                    foreach (var vertex in polyline.VertexList)
                    {
                        Pair(0, "VERTEX"); Pair(8, LayerName(figure)); Point(10, vertex);
                    }
                    Pair(0, "SEQEND"); Pair(8, LayerName(figure));
                    break;
                case vdInsert insert when insert.Block != null:
                    Start("INSERT", figure); Pair(2, insert.Block.Name); Point(10, insert.InsertionPoint);
                    Number(41, insert.Xscale); Number(42, insert.Yscale); Number(43, insert.Zscale);
                    Number(50, insert.Rotation * 180 / Math.PI);
                    break;
                case vdDimension dimension:
                    Start("LINE", figure); Point(10, dimension.DefPoint1); Point(11, dimension.DefPoint2);
                    var position = dimension.UsingDefaultTextPosition ? dimension.LinePosition : dimension.TextPosition;
                    var label = string.IsNullOrEmpty(dimension.dimText) ? dimension.DimLength.ToString("0.####", CultureInfo.InvariantCulture) : dimension.dimText;
                    WriteText(figure, label, position, dimension.Style?.TextHeight ?? 0.18, dimension.Rotation);
                    break;
            }
        }

        private void WriteText(vdFigure figure, string text, gPoint insertionPoint, double height, double rotation)
        {
            Start("TEXT", figure); Point(10, insertionPoint); Number(40, height);
            Pair(1, text ?? string.Empty); Number(50, rotation * 180 / Math.PI);
        }

        private void Start(string kind, vdFigure figure)
        {
            Pair(0, kind);
            Pair(8, LayerName(figure));
            if (figure.PenColor != null && figure.PenColor.ColorIndex > 0)
                Pair(62, figure.PenColor.ColorIndex.ToString(CultureInfo.InvariantCulture));
        }

        private static string LayerName(vdFigure figure) => string.IsNullOrEmpty(figure.Layer?.Name) ? "0" : figure.Layer.Name;

        private void Point(int code, gPoint point)
        {
            Number(code, point.x);
            Number(code + 10, point.y);
            Number(code + 20, point.z);
        }

        private void Number(int code, double value) => Pair(code, value.ToString("0.0#########", CultureInfo.InvariantCulture));

        private void Pair(int code, string value)
        {
            writer.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            writer.WriteLine(value);
        }
    }

    public class vdDXFopen
    {
        /// <summary>
        /// Reads the layers, blocks and entities of an ASCII DXF file into the document (kinds this
        /// reader does not know are skipped); false (and a GenericError) when the file cannot be read.
        /// </summary>
        public bool LoadDXF(vdDocument document, string fileName)
        {
            try
            {
                var records = new List<DxfRecord>();
                using (var file = new System.IO.StreamReader(fileName))
                {
                    while (true)
                    {
                        var record = new DxfRecord();
                        DxfRecord.ReadRecord(file, record);
                        records.Add(record);
                        if (record.CodeStr == 0 && record.ValueStr == "EOF")
                            break;
                    }
                }

                document.New();
                document.FileName = fileName;
                var position = 0;
                while (position < records.Count)
                {
                    var record = records[position++];
                    if (record.CodeStr != 0 || record.ValueStr != "SECTION" || position >= records.Count)
                        continue;
                    var section = records[position++].ValueStr;
                    if (section == "TABLES")
                        position = ReadLayers(document, records, position);
                    else if (section == "BLOCKS")
                        position = ReadBlocks(document, records, position);
                    else if (section == "ENTITIES")
                        position = ReadEntities(document, records, position, document.Model.Entities);
                }
                return true;
            }
            catch (Exception ex)
            {
                document.RaiseGenericError("vdDXFopen.LoadDXF", ex.Message);
                return false;
            }
        }

        private static bool IsEnd(DxfRecord record) => record.CodeStr == 0 && (record.ValueStr == "ENDSEC" || record.ValueStr == "EOF");

        /// <summary>The group codes of one object, up to the next code 0.</summary>
        private static List<DxfRecord> ReadObject(List<DxfRecord> records, ref int position)
        {
            var values = new List<DxfRecord>();
            while (position < records.Count && records[position].CodeStr != 0)
                values.Add(records[position++]);
            return values;
        }

        private static string Text(List<DxfRecord> values, int code, string fallback = null) =>
            values.FirstOrDefault(v => v.CodeStr == code)?.ValueStr ?? fallback;

        private static double Number(List<DxfRecord> values, int code, double fallback = 0) =>
            double.TryParse(Text(values, code), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        private static gPoint Point(List<DxfRecord> values, int code) =>
            new gPoint(Number(values, code), Number(values, code + 10), Number(values, code + 20));

        private static int ReadLayers(vdDocument document, List<DxfRecord> records, int position)
        {
            while (position < records.Count && !IsEnd(records[position]))
            {
                var record = records[position++];
                var values = ReadObject(records, ref position);
                if (record.CodeStr != 0 || record.ValueStr != "LAYER" || Text(values, 2) == null)
                    continue;
                var name = Text(values, 2);
                var color = (short)Number(values, 62, 7);
                var layer = document.Layers.FindName(name) ?? document.Layers.Add(name);
                layer.On = color >= 0;
                layer.PenColor.OldColorIndex = Math.Abs(color);
            }
            return position;
        }

        private static int ReadBlocks(vdDocument document, List<DxfRecord> records, int position)
        {
            while (position < records.Count && !IsEnd(records[position]))
            {
                var record = records[position++];
                var values = ReadObject(records, ref position);
                if (record.CodeStr != 0 || record.ValueStr != "BLOCK")
                    continue;
                var block = new vdBlock(document, Text(values, 2)) { Origin = Point(values, 10) };
                position = ReadEntities(document, records, position, block.Entities, "ENDBLK");
                document.Blocks.AddItem(block, true);
            }
            return position;
        }

        private static int ReadEntities(vdDocument document, List<DxfRecord> records, int position, List<vdFigure> target, string end = null)
        {
            while (position < records.Count && !IsEnd(records[position]))
            {
                var record = records[position++];
                var values = ReadObject(records, ref position);
                if (record.CodeStr != 0)
                    continue;
                if (record.ValueStr == end)
                    break;
                vdFigure figure = null;
                switch (record.ValueStr)
                {
                    case "LINE":
                        figure = new vdLine(document, Point(values, 10), Point(values, 11));
                        break;
                    case "CIRCLE":
                        figure = new vdCircle(document, Point(values, 10), Number(values, 40));
                        break;
                    case "ARC":
                        figure = new vdArc(document, Point(values, 10), Number(values, 40), Number(values, 50) * Math.PI / 180, Number(values, 51) * Math.PI / 180);
                        break;
                    case "TEXT":
                        figure = new vdText(document, Text(values, 1, string.Empty), Point(values, 10), Number(values, 40, 1)) { Rotation = Number(values, 50) * Math.PI / 180 };
                        break;
                    case "ATTDEF":
                        figure = new vdAttribDef(document) { InsertionPoint = Point(values, 10), Height = Number(values, 40, 1), ValueString = Text(values, 1), TagString = Text(values, 2) };
                        break;
                    case "LWPOLYLINE":
                        var xs = values.Where(v => v.CodeStr == 10).ToList();
                        var ys = values.Where(v => v.CodeStr == 20).ToList();
                        var lwPoints = new gPoints();
                        for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++)
                            lwPoints.Add(new gPoint(double.Parse(xs[i].ValueStr, CultureInfo.InvariantCulture), double.Parse(ys[i].ValueStr, CultureInfo.InvariantCulture)));
                        figure = new vdPolyline(document, lwPoints);
                        break;
                    case "POLYLINE":
                        var points = new gPoints();
                        while (position < records.Count && records[position].ValueStr == "VERTEX" && records[position].CodeStr == 0)
                        {
                            position++;
                            points.Add(Point(ReadObject(records, ref position), 10));
                        }
                        if (position < records.Count && records[position].CodeStr == 0 && records[position].ValueStr == "SEQEND")
                        {
                            position++;
                            ReadObject(records, ref position);
                        }
                        figure = new vdPolyline(document, points);
                        break;
                    case "INSERT":
                        var block = document.Blocks.FindName(Text(values, 2));
                        if (block != null)
                        {
                            figure = new vdInsert(document, block, Point(values, 10), Number(values, 50) * Math.PI / 180,
                                Number(values, 41, 1), Number(values, 42, 1), Number(values, 43, 1));
                        }
                        break;
                }
                if (figure == null)
                    continue;
                var layerName = Text(values, 8, "0");
                figure.Layer = document.Layers.FindName(layerName) ?? document.Layers.Add(layerName);
                if (values.Any(v => v.CodeStr == 62))
                    figure.PenColor = new vdColor { OldColorIndex = (short)Number(values, 62) };
                target.Add(figure);
            }
            return position;
        }
    }
}
