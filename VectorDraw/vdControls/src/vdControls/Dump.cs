using System.Windows.Forms;
using VectorDraw.Actions;
using VectorDraw.Actions.LispInterface;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
#if VDNET8
using vdControls;
#else
using vdControls2;
#endif

namespace vdControls
{
    public static class Dump
    {
        public static bool StartUp
        {
            get { return true; }
            set { }
        }
    }

}
