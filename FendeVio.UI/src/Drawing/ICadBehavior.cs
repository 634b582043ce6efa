using VectorDraw.Professional.Control;
using VectorDraw.Professional.vdObjects;

namespace FendeVio.UI.Drawing
{
    /// <summary>
    /// Represents a behavior that can be attached to a VectorDraw control and document.
    /// </summary>
    public interface ICadBehavior
    {
        /// <summary>
        /// Attaches the behavior to the provided control and document.
        /// </summary>
        void Attach(VectorDrawBaseControl control, vdDocument doc);

        /// <summary>
        /// Detaches the behavior from the control and document.
        /// </summary>
        void Detach();

        /// <summary>
        /// Represents the unique key for the behavior.
        /// </summary>
        string Key { get; }
    }
}
