// Stand-in for VectorDraw's VDF reader and writer: only the members this tree calls. No VDF, VDI,
// VDP or metafile is read or written here.
using System;
using System.IO;
using VectorDraw.Professional.Serialize;
using VectorDraw.Professional.vdObjects;

namespace OpenVDF
{
    public static class StreamReader
    {
        public static bool IsVdfValid(vdfReader reader, bool throwOnError) => false;

        public static bool ReadDocument(vdfReader reader, vdDocument document, bool throwOnError) => false;
    }

    public static class StreamWriter
    {
        public static bool Write(vdfWriter writer, vdDocument document, bool throwOnError) => false;
    }

    public static class ConversionUtilities
    {
        public static bool OpenMetafile(string fileName, vdDocument document) => false;

        public static MemoryStream OpenVdf_ConvertToStream(vdDocument document, string fileName, Delegate percent) => null;

        public static bool OpenVdp(string fileName, vdDocument document, Delegate percent) => false;

        public static bool OpenVdf_SaveFromStream(string fileName, vdDocument document, Delegate percent) => false;
    }
}
