// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Translators): a plain reader that reads nothing.
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>Reads a DWG/DXF file into entities; the stand-in has no reader, so it gives none.</summary>
    public class ReadAutodesk : ReadFileAsync
    {
        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, bool skipProxies = false) { }
        public ReadAutodesk(Stream stream, string password = null, bool fixErrors = false, bool skipProxies = false) { }

        public EntityList Entities { get; } = new();
        public BlockKeyedCollection Blocks { get; } = new();
        public bool SkipLayouts { get; set; }
        public bool SkipExternalReferences { get; set; }
        public bool SkipProxies { get; set; }
        public bool SkipOleObjects { get; set; }

        public void FillAllCollectionsData(DesignDocument document) { }


        public LayerKeyedCollection Layers { get; } = new();
        /// <summary>What went wrong while reading (nothing, here).</summary>
        public string Log { get; } = string.Empty;

        public void FillAllCollectionsData(DesignDocument document, conflictPolicy policy) { }
    }
}
