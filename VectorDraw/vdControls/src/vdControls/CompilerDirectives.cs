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
    public delegate void ChangeCoordEventHandler(short stype, double x, double y, double z, ref string NewString);
}
