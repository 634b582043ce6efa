// Stand-in for VectorDraw's DXF reader and writer (vdDXFopen, vdDXFSAVE): placeholder.
using VectorDraw.Professional.vdObjects;

namespace vdDXF
{
    public class vdDXFopen
    {
        public bool LoadDXF(vdDocument document, string fileName) => false;
    }

    public class vdDXFSAVE
    {
        public bool SaveDXF(vdDocument document, string fileName) => false;
    }
}
