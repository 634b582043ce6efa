// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot, devDept.Eyeshot.Entities, devDept.Serialization):
// the document and its keyed collections (entities, blocks, layers, line types, hatch patterns, text
// styles) as plain data, arcs, views, hidden-line settings and a native reader that reads nothing.
using System.Collections.ObjectModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>A rotation; a standard view converts to its rotation (the stand-in keeps the view).</summary>
    public class Quaternion
    {
        public viewType? View { get; set; }
        public static implicit operator Quaternion(viewType view) => new() { View = view };
    }
}

namespace devDept.Eyeshot
{
    public enum viewType { Top, Bottom, Front, Rear, Left, Right, Isometric, Trimetric, Dimetric, Other, Iso, Axonometric }

    public enum hiddenLinesViewType { HiddenLinesRemoved, HiddenLinesVisible, Realistic, Wires }

    public enum contentType { Geometry, Tessellation, GeometryAndTessellation, Model, sMetal, Dwg, DXF }

    /// <summary>Entities; Regen and the box cover every entity.</summary>
    public class EntityList : List<Entity>
    {
        public void Regen() { foreach (var e in this) e.Regen(); }

        public Point3DBox Box => new(this);
        public devDept.Geometry.Point3D BoxMin => Box.Min;
        public devDept.Geometry.Point3D BoxMax => Box.Max;

        public readonly struct Point3DBox
        {
            public Point3DBox(IEnumerable<Entity> entities)
            {
                var mins = entities.Select(e => e.BoxMin).Where(p => p != null).ToList();
                var maxs = entities.Select(e => e.BoxMax).Where(p => p != null).ToList();
                Min = mins.Count == 0 ? null : new(mins.Min(p => p.X), mins.Min(p => p.Y), mins.Min(p => p.Z));
                Max = maxs.Count == 0 ? null : new(maxs.Max(p => p.X), maxs.Max(p => p.Y), maxs.Max(p => p.Z));
            }
            public devDept.Geometry.Point3D Min { get; }
            public devDept.Geometry.Point3D Max { get; }
        }

        public void Regen(RegenParams data) { foreach (var e in this) e.Regen(data?.ChordalError ?? 0.01); }
    }

    /// <summary>Items kept by name; adding a name already there replaces nothing (AddOrReplace does).</summary>
    public abstract class NamedKeyedCollection<T> : KeyedCollection<string, T>
    {
        protected NamedKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        public void AddOrReplace(T item)
        {
            var key = GetKeyForItem(item);
            if (Contains(key)) Remove(key);
            Add(item);
        }
    }

    public class BlockKeyedCollection : NamedKeyedCollection<Block>
    {
        protected override string GetKeyForItem(Block item) => item.Name;
    }

    public class LayerKeyedCollection : NamedKeyedCollection<Layer>
    {
        protected override string GetKeyForItem(Layer item) => item.Name;
    }

    public class LineTypeKeyedCollection : NamedKeyedCollection<LinePattern>
    {
        protected override string GetKeyForItem(LinePattern item) => item.Name;

        /// <summary>Adds a named dash pattern.</summary>
        public void Add(string name, float[] pattern) => Add(new LinePattern(name, pattern));
    }

    public class HatchPatternKeyedCollection : NamedKeyedCollection<HatchPattern>
    {
        protected override string GetKeyForItem(HatchPattern item) => item.Name;
    }

    public class TextStyleKeyedCollection : NamedKeyedCollection<TextStyle>
    {
        protected override string GetKeyForItem(TextStyle item) => item.Name;

        /// <summary>Points the named style at a TTF file (the stand-in draws no text).</summary>
        public void LoadFont(string styleName, string fileName)
        {
            if (!Contains(styleName)) Add(new TextStyle(styleName, "Arial"));
            this[styleName].FileName = fileName;
        }
    }

    /// <summary>A named dash pattern.</summary>
    public class LinePattern
    {
        public LinePattern(string name, float[] pattern, string description = null)
        {
            Name = name;
            Pattern = pattern;
            Description = description;
        }
        public string Name { get; set; }
        public float[] Pattern { get; set; }
        public string Description { get; set; }
    }

    /// <summary>One line family of a hatch pattern.</summary>
    public class HatchPatternLine
    {
        public HatchPatternLine(double angle, devDept.Geometry.Point2D origin, double deltaX, double deltaY, double[] dashes = null)
        {
            Angle = angle; Origin = origin; DeltaX = deltaX; DeltaY = deltaY; Dashes = dashes ?? Array.Empty<double>();
        }
        public double Angle { get; set; }
        public devDept.Geometry.Point2D Origin { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double[] Dashes { get; set; }
    }

    /// <summary>A named hatch pattern.</summary>
    public class HatchPattern
    {
        public HatchPattern(string name, HatchPatternLine[] lines, string description = null)
        {
            Name = name; Lines = lines; Description = description;
        }
        public string Name { get; set; }
        public HatchPatternLine[] Lines { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A named text style.</summary>
    public class TextStyle
    {
        public TextStyle(string name, string fontFamilyName)
        {
            Name = name; FontFamilyName = fontFamilyName;
        }
        public string Name { get; set; }
        public string FontFamilyName { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>The model: entities, blocks, layers and styles, in one unit.</summary>
    public class DesignDocument
    {
        public DesignDocument()
        {
            Layers.Add(new Layer("Default"));
            TextStyles.Add(new TextStyle("Default", "Arial"));
        }

        public EntityList Entities { get; } = new();
        public BlockKeyedCollection Blocks { get; } = new();
        public LayerKeyedCollection Layers { get; } = new();
        public LineTypeKeyedCollection LineTypes { get; } = new();
        public HatchPatternKeyedCollection HatchPatterns { get; } = new();
        public TextStyleKeyedCollection TextStyles { get; } = new();
        public devDept.Geometry.linearUnitsType Units { get; set; } = devDept.Geometry.linearUnitsType.Millimeters;
        public List<Sheet> Sheets { get; } = new();
        public Sheet ActiveSheet { get; set; }
    }

    /// <summary>Settings of a hidden-line view.</summary>
    public class HiddenLinesViewSettings
    {
        public bool KeepEntityLineWeight { get; set; }
        public bool KeepEntityColor { get; set; }
        public bool FillRegions { get; set; }
        public bool TreatWhiteAsBlack { get; set; }
    }
}

namespace devDept.Serialization
{
    /// <summary>Reads the native file format; the stand-in has no reader, so it gives nothing.</summary>
    public class ReadFile : ReadFileAsync
    {
        /// <summary>
        /// Both constructors ignore all their arguments. The stream is never read, and it is left
        /// open even when leaveOpen is false, which in Eyeshot asks the reader to close it. As a
        /// result, Entities, Blocks, Layers and Materials always stay empty.
        /// </summary>
        public ReadFile(Stream stream, bool leaveOpen = false, contentType content = contentType.GeometryAndTessellation) { }
        public ReadFile(string fileName, bool leaveOpen = false, contentType content = contentType.GeometryAndTessellation) { }

        public EntityList Entities { get; } = new();
        public BlockKeyedCollection Blocks { get; } = new();

        /// <summary>
        /// The empty body leaves the document untouched. In Eyeshot, this call copies the layers,
        /// blocks, materials and other collections that were read into the document.
        /// </summary>
        public void FillAllCollectionsData(DesignDocument document) { }

        public ReadFile(Stream stream, contentType content) : this(stream, false, content) { }

        public LayerKeyedCollection Layers { get; } = new();
        public MaterialKeyedCollection Materials { get; } = new();
    }
}
