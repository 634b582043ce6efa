// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Translators): the DWG and DXF readers. Plain readers
// that read nothing, like ReadAutodesk.
using System.IO;

namespace devDept.Eyeshot.Translators
{
    public class ReadDWG : ReadAutodesk
    {
        public ReadDWG(Stream stream) : base(stream) { }

        public bool Simplify { get; set; }
    }

    public class ReadDXF : ReadAutodesk
    {
        public ReadDXF(Stream stream) : base(stream) { }

        public bool Simplify { get; set; }
    }
}

namespace devDept.Eyeshot
{
    public abstract partial class ReadFileAsync
    {
        /// <summary>Copies what was read into the document, on the layer given (the stand-in reads nothing).</summary>
        public void OpenTo(DesignDocument document, object layerName, bool purge) => OpenTo(document);
    }
}
