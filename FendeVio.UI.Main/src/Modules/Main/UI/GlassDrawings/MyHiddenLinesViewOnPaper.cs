/*
 * Subclasses Eyeshot's paper hidden-lines view, forwards both constructor arguments, and leaves
 * WorkCompleted empty so the base completion handling never runs.
 */
using devDept.Eyeshot.Control;

namespace FendeVio.Modules.Main.UI.GlassDrawings
{
    public class MyHiddenLinesViewOnPaper : devDept.Eyeshot.Control.HiddenLinesViewOnPaper
    {
        public MyHiddenLinesViewOnPaper(HiddenLinesViewSettingsEx viewSettings, double orthographicScale) : base(viewSettings, orthographicScale)
        {
        }

        public override void WorkCompleted(object sender)
        {
        }
    }
}
