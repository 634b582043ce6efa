// Stand-in for VectorDraw's vdxFcnv resources (vdxFcnv.Properties.Resources): the AutoCAD plot-style
// table the converter hands to the native converter when exporting print styles. The table itself is
// not in the tree, so it is empty here.
namespace vdxFcnv.Properties
{
    internal static class Resources
    {
        internal static byte[] acad_ctb => new byte[0];
    }
}
