/*
 * Records a checkResolve kind with a handle, a style name and a segment index, all set by the
 * constructor.
 */
namespace vdDXF 
{
    internal class DXFResolve
    {
        internal checkResolve m_flag;
        internal int m_segment;
        internal string m_handle;
        internal string m_stylename;

        public DXFResolve(checkResolve flag, string handle, string name, int segment)
        {
            m_flag = flag;
            m_handle = handle;
            m_stylename = name;
            m_segment = segment;
        }
    }
}
