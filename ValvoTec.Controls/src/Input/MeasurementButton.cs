/*
 * A Button whose static constructor keys its default style to its own type; its click override
 * only calls the base.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvoTec.Controls.Input
{
    internal class MeasurementButton : Button
    {
        static MeasurementButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MeasurementButton), new FrameworkPropertyMetadata(typeof(MeasurementButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();
        }
    }
}
