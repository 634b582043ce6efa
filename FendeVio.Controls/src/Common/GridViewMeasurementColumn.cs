/*
 * Defines a RadGridView column whose editor is a plain TextBox bound to the column's
 * DataMemberBinding path through a MeasurementRoundingConverter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FendeVio.Controls.Converters;

namespace FendeVio.Controls.Common
{
    public class GridViewMeasurementColumn : GridViewBoundColumnBase
    {
        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            var textbox = new TextBox();
            // Tells the base column that the editor's value lives in TextBox.Text.
            base.BindingTarget = TextBox.TextProperty;

            var valueBinding = CreateValueBinding();

            textbox.SetBinding(TextBox.TextProperty, valueBinding);
            return textbox;
        }

        private Binding CreateValueBinding()
        {
            // With Explicit, typed text reaches the data item only when UpdateSource is called on
            // this binding, and conversion or setter exceptions then show up as validation errors.
            return new Binding
            {
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true,
                ValidatesOnExceptions = true,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Converter = new MeasurementRoundingConverter(),
                Path = new PropertyPath(DataMemberBinding.Path.Path)
            };
        }
    }
}
