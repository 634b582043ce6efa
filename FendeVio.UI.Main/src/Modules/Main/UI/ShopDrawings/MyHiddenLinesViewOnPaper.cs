/*
 * A paper hidden-lines view that passes its settings and orthographic scale to the base class and
 * overrides WorkCompleted with an empty body, so the base WorkCompleted logic is not invoked.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Serialization;
using Newtonsoft.Json;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class MyHiddenLinesViewOnPaper : HiddenLinesViewOnPaper
    {
        public MyHiddenLinesViewOnPaper(HiddenLinesViewSettingsEx viewSettings, double orthographicScale) :
            base(viewSettings, orthographicScale)
        {

        }


        public override void WorkCompleted(object sender)
        {
            //Implement this method for no op.
        }
    }
}
