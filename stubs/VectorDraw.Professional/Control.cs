// Stand-in for VectorDraw Professional: only the members this tree calls. The control shows no
// drawing; it holds the document that is drawn into.
using System.Windows.Forms;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.Control
{
    /// <summary>The drawing surface control (a plain WinForms control here).</summary>
    public class VectorDrawBaseControl : System.Windows.Forms.Control
    {
        private vdDocument activeDocument;

        public vdDocument ActiveDocument
        {
            get
            {
                EnsureDocument();
                return activeDocument;
            }
        }

        public bool EnableAutoGripOn { get; set; } = true;

        /// <summary>Creates the document when the control has none yet.</summary>
        public void EnsureDocument()
        {
            if (activeDocument == null)
                activeDocument = new vdDocument { ActiveActionControl = this };
        }
    }
}
