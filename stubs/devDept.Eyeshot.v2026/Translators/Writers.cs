// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot, devDept.Eyeshot.Translators, devDept.Serialization):
// the file writers this tree calls. Plain: no DXF, DWG or native format is written; DoWork leaves the
// target empty and logs nothing.
using devDept.Eyeshot;

namespace devDept.Eyeshot
{
    /// <summary>A writing job; DoWork runs it, Log holds what went wrong (nothing, here).</summary>
    public abstract class WriteFileAsync : WorkUnit
    {
        protected WriteFileAsync(Stream stream) => Stream = stream;
        protected WriteFileAsync(string fileName) => FileName = fileName;

        public Stream Stream { get; }
        public string FileName { get; }
        public string Log { get; protected set; } = string.Empty;

        /// <summary>Creates the target file, empty (the stand-in has no writer).</summary>
        public override void DoWork()
        {
            if (Stream == null && FileName != null) File.WriteAllBytes(FileName, Array.Empty<byte>());
        }
    }
}

namespace devDept.Eyeshot.Translators
{
    public enum autodeskVersionType { _2004, _2007, _2010, _2013, _2018, Autocad2013, AutoCad2010 }

    /// <summary>What to write: the document, and the sheets' document when there is one.</summary>
    public class WriteAutodeskParams
    {
        public WriteAutodeskParams(DesignDocument document) => Document = document;

        public WriteAutodeskParams(DesignDocument document, DesignDocument drawingDocument, bool explodeViews, bool writeSheetsAsModelSpace, double scale, bool purge)
        {
            Document = document; DrawingDocument = drawingDocument; Purge = purge;
        }

        public DesignDocument Document { get; }
        public DesignDocument DrawingDocument { get; }
        public autodeskVersionType Version { get; set; } = autodeskVersionType._2004;
        public WriteAutodesk.formatType Format { get; set; } = WriteAutodesk.formatType.dwg;
        public string Password { get; set; }
        public bool Purge { get; set; }
    }

    /// <summary>Writes DWG/DXF; the stand-in writes nothing.</summary>
    public class WriteAutodesk : WriteFileAsync
    {
        public enum formatType { dwg, dxf }

        public WriteAutodesk(WriteAutodeskParams parameters, Stream stream) : base(stream) => Parameters = parameters;
        public WriteAutodesk(WriteAutodeskParams parameters, string fileName) : base(fileName) => Parameters = parameters;

        public WriteAutodeskParams Parameters { get; }
    }
}

namespace devDept.Serialization
{
    public enum serializationType { BinaryDesign, Binary, Json }

    /// <summary>What to write in the native format.</summary>
    public class WriteFileParams
    {
        public WriteFileParams(DesignDocument document, contentType content = contentType.GeometryAndTessellation, object tag = null)
        {
            Document = document; Content = content; Tag = tag;
        }

        public DesignDocument Document { get; }
        public contentType Content { get; set; }
        public serializationType SerializationMode { get; set; }
        public object Tag { get; }
    }

    /// <summary>Writes the native format; the stand-in writes nothing.</summary>
    public class WriteFile : WriteFileAsync
    {
        public WriteFile(WriteFileParams parameters, Stream stream) : base(stream) => Parameters = parameters;
        public WriteFile(WriteFileParams parameters, string fileName) : base(fileName) => Parameters = parameters;

        public WriteFileParams Parameters { get; }
    }
}

namespace devDept
{
    /// <summary>A job a workspace runs (reading, writing, hidden-line views).</summary>
    public abstract class WorkUnit
    {
        /// <summary>Runs the job in the caller's thread.</summary>
        public virtual void DoWork() { }
    }
}

namespace devDept.Eyeshot
{
    public enum projectionType { Perspective, Orthographic, Parallel }

    public enum actionType { None, SelectByPick, SelectByBox, Zoom, Pan, Rotate }

    /// <summary>A file-reading job; Result says whether it read anything (the stand-ins read nothing).</summary>
    public abstract partial class ReadFileAsync : WorkUnit
    {
        public bool Result { get; protected set; }
    }
}

namespace devDept.Graphics
{
    public enum depthStencilStateType { DepthTestLess, DepthTestOff, DepthTestLessEqual }
}

namespace devDept.Geometry
{
    public enum lineWeightPrintingUnitsType { Millimeters, Inches }
}
