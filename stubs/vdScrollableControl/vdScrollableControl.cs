// Stand-in for VectorDraw's scrollable drawing control: only the members this tree calls. A plain
// WinForms UserControl that holds the base control filling it; nothing is drawn.
using System.Windows.Forms;
using VectorDraw.Professional.Control;

namespace vdScrollableControl
{
    public class vdScrollableControl : UserControl
    {
        public vdScrollableControl()
        {
            BaseControl = new VectorDrawBaseControl { Dock = DockStyle.Fill };
            Controls.Add(BaseControl);
        }

        public VectorDrawBaseControl BaseControl { get; }

        /// <summary>Whether right-clicking the layout tabs offers a menu.</summary>
        public bool ShowLayoutPopupMenu { get; set; }
    }
}
