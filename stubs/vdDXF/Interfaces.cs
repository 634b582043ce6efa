// Stand-in for VectorDraw's vdDXF library: the types its DXF reader fragment (vdDXF) names that are not
// in the tree, written from its use.
using System.Runtime.InteropServices;

namespace vdDXF
{
    /// <summary>One group code and value of a DXF file.</summary>
    [ComVisible(true)]
    public interface IDxfRecord
    {
        short CodeStr { get; }
        string ValueStr { get; }
    }

    /// <summary>A read-only list of DXF records.</summary>
    [ComVisible(true)]
    public interface IDxfRecords
    {
        int Count { get; }
        IDxfRecord this[int index] { get; }
    }

    /// <summary>The sections of a DXF file.</summary>
    internal enum Section
    {
        Unknown,
        Header,
        Tables,
        Blocks,
        Entities,
        Objects,
        ACDSDATA,
        EndOfFile
    }

    /// <summary>Whether a BLOCK_RECORD entry is a block or a layout.</summary>
    internal enum checkBlocksorLayout
    {
        Block,
        Layout
    }
}
