// Stand-in for VectorDraw Professional: only the members this tree calls. No file format is read
// or written here.
using System.IO;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.Serialize
{
    public class vdfReader
    {
        public vdfReader(Stream stream)
        {
            BaseStream = stream;
        }

        public Stream BaseStream { get; }
    }

    public class vdfWriter
    {
        public vdfWriter(Stream stream)
        {
            BaseStream = stream;
        }

        public Stream BaseStream { get; }

        public void Close()
        {
        }
    }

    /// <summary>OBJ files: no reader here, nothing opens.</summary>
    public class vdOBJ_Format
    {
        public bool Open(string fileName, vdDocument document) => false;
    }

    /// <summary>STL files: no reader or writer here.</summary>
    public class vdSTL_Format
    {
        public bool Open(string fileName, vdDocument document) => false;

        public bool Save(string fileName, vdDocument document) => false;
    }
}
