 
/*
 * Carries one vertex's data as public fields: four vertex values, a bulge, a start and end width,
 * a layer name and a color index, all set by the constructor.
 */
namespace vdDXF 
{
    public class vdDXFvertex
    {
        public double m_vertex1 = 0.0d;
        public double m_vertex2 = 0.0d;
        public double m_vertex3 = 0.0d;
        public double m_vertex4 = 0.0d;
        public double m_bulge = 0.0d;
        public double m_startwidth = 0.0d;
        public double m_endwidth = 0.0d;
        public string m_layer;
        public int m_colorindex = -1;

        /// <summary>
        /// The constructor does not set this, so it stays false until assigned.
        /// </summary>
        public bool SetStandardFlag;
        public vdDXFvertex(double vertex1, double vertex2, double vertex3, double vertex4, double bulge, double startwidth, double endwidth, string layer, int colorindex)
        {
            m_vertex1 = vertex1;
            m_vertex2 = vertex2;
            m_vertex3 = vertex3;
            m_vertex4 = vertex4;
            m_bulge = bulge;
            m_startwidth = startwidth;
            m_endwidth = endwidth;
            m_layer = layer;
            m_colorindex = colorindex;
        }
    }
}
