/*
 * Declares the delegate shape for a void handler taking one string label.
 */
namespace FendeVio.UI.Drawing
{
    public delegate void ComponentSelectedEventHandler(string label);
}
