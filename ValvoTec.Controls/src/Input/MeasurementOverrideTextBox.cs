/*
 * Text box that edits an optional length override. A null Measurement means the value is
 * inherited: the formatted InheritedValue is shown in the PART_InheritedValueText template element
 * and Text is empty. A number is formatted into Text and the control enters the Overriden visual
 * state. Typed text is parsed through MeasurementUtils into Measurement, and Measurement changes
 * are formatted back into Text; the two private flags stop each direction from re-triggering the
 * other. Parse failures mark the Measurement binding invalid. A change to IsMetric, DisplayUnit or
 * InheritedValue, applying the template, or losing focus without an error all redraw through
 * RefreshDisplayText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValvoTec.Controls.Input
{
    public class MeasurementOverrideTextBox : TextBox
    {
        // whether changing the measurement was initiated by this control or something else
        private Boolean isMeasurementChanging = false;

        // whether changing the text was initiated by this control or something else
        private Boolean isTextChanging = false;

        private TextBlock part_inheritedValueText;

        /// <summary>
        /// A change only reformats the display; the stored number is not converted, so a stored 25
        /// is relabelled from millimetres to inches.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register("IsMetric", typeof(Boolean),
            typeof(MeasurementOverrideTextBox), new PropertyMetadata(false, OnIsMetricChanged));

        /// <summary>
        /// MeasurementUtils recognises "Fractional", "Decimal" and "Architectural"; any other
        /// string formats an imperial number with no unit mark.
        /// </summary>
        public static readonly DependencyProperty DisplayUnitProperty = DependencyProperty.Register("DisplayUnit", 
            typeof(String), typeof(MeasurementOverrideTextBox), new PropertyMetadata("Decimal", OnDisplayUnitChanged));

        /// <summary>
        /// Two-way by default with a null default, and null is the inherited state, so clearing the
        /// text sends null to a bound source rather than the inherited number.
        /// </summary>
        public static readonly DependencyProperty MeasurementProperty = DependencyProperty.Register("Measurement",
            typeof(Double?), typeof(MeasurementOverrideTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MeasurementPropertyChanged));

        /// <summary>
        /// Has no change callback, and nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(String),
            typeof(MeasurementOverrideTextBox), new PropertyMetadata("Metric"));

        /// <summary>
        /// Changing this redraws, but the template text only changes while Measurement is null.
        /// </summary>
        public static readonly DependencyProperty InheritedValueProperty = DependencyProperty.Register("InheritedValue", 
            typeof(Double), typeof(MeasurementOverrideTextBox), new PropertyMetadata(0.0, OnInheritedValueChanged));

        static MeasurementOverrideTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MeasurementOverrideTextBox), new FrameworkPropertyMetadata(typeof(MeasurementOverrideTextBox)));
            TextBox.TextProperty.OverrideMetadata(typeof(MeasurementOverrideTextBox), new FrameworkPropertyMetadata(null));
        }

        private static void MeasurementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementOverrideTextBox)d).OnMeasurementPropertyChanged();
        }

        /// <summary>
        /// Returns early when the change came from OnTextChanged, so the user's typing is not
        /// rewritten mid-edit. Example: imperial 30.5 shows as 2'-6 1/2" with "Architectural" and
        /// as 30 1/2" with "Fractional".
        /// </summary>
        private void OnMeasurementPropertyChanged()
        {
            if (isTextChanging)
            {
                return; 
            }

            // Raised so that the Text assignment below makes OnTextChanged return early instead of
            // parsing the formatted text again.
            isMeasurementChanging = true;

            try
            {
                if (Measurement.HasValue)
                { 
                    var args = new Measurement()
                    { 
                        Value = Measurement.Value,
                        DisplayFormat = this.DisplayUnit, 
                        IsMetric = IsMetric
                    };
                    MeasurementUtils.FormatMeasurement(args);
                    this.Text = args.Text;

                    VisualStateManager.GoToState(this, "Overriden", true);
                }
                else
                {
                    this.Text = null;

                    VisualStateManager.GoToState(this, "Inherited", true);
                }
            }
            catch (Exception)
            {
                // A formatting failure is swallowed and Text keeps what it held; finally still
                // lowers the flag.
                return;
            }
            finally
            {
                isMeasurementChanging = false;
            }
        }

        /// <summary>
        /// When the text starts empty, Measurement is set to null and the Overriden state is
        /// entered without a transition.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                this.Measurement = null;
                VisualStateManager.GoToState(this, "Overriden", false);
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (isMeasurementChanging)
            {
                return;
            }

            // Raised so that assigning Measurement below makes OnMeasurementPropertyChanged return
            // early, leaving the typed text as it is until focus is lost.
            isTextChanging = true;

            try
            {
                if (string.IsNullOrWhiteSpace(this.Text))
                {
                    this.Measurement = null;
                    VisualStateManager.GoToState(this, "Inherited", true);
                }
                else if (IsMetric)
                {
                    // Metric mode also accepts inch or foot input: 1" becomes 25.4 and is rounded
                    // to 25, and 12.7 or 12.7mm rounds to 13.
                    var measurement = MeasurementUtils.ParseToMillimeters(this.Text);
                    this.Measurement = measurement.Value;
                    VisualStateManager.GoToState(this, "Overriden", true);
                }
                else
                {
                    // 5'-6" yields 66 inches; text containing mm is converted and rounded to the
                    // nearest 1/16 inch.
                    var measurement = MeasurementUtils.ParseToInchesMeasurement(this.Text);
                    this.Measurement = measurement.Value;
                    VisualStateManager.GoToState(this, "Overriden", true);
                }

                // Every successful branch, including clearing, removes an error marked earlier.
                if(this.GetBindingExpression(MeasurementProperty) != null)
                {
                    System.Windows.Controls.Validation.ClearInvalid(this.GetBindingExpression(MeasurementProperty));
                }
            }
            catch (Exception)
            {
                // Measurement keeps its previous value because parsing threw before the
                // assignment; the error is attached only if a binding exists.
                var dataError = new DataErrorValidationRule();
                if (this.GetBindingExpression(MeasurementProperty) != null)
                {
                    var err = new ValidationError(dataError, this.GetBindingExpression(MeasurementProperty));
                    err.ErrorContent = "This is not a valid input";
                    System.Windows.Controls.Validation.MarkInvalid(this.GetBindingExpression(MeasurementProperty), err);
                }
                // This is not a value that we anticipate.
                // Ignore. Leave the original.
                return;
            }
            finally
            {
                isTextChanging = false;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            var tb = this;
            // SelectAll is queued on the dispatcher, so it runs after this method and the base
            // focus handling finish.
            Dispatcher.BeginInvoke(() =>
            {
                tb.SelectAll();
            });

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Text with a validation error stays as typed so it can be corrected.
            if (!System.Windows.Controls.Validation.GetHasError(this))
            {
                RefreshDisplayText();
            }
            base.OnLostFocus(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Query TemplateParts
            this.part_inheritedValueText = this.GetTemplateChild("PART_InheritedValueText") as TextBlock;

            if (this.part_inheritedValueText == null)
            {
                // Without this TextBlock there is nowhere to show the inherited value, so a
                // template that lacks it fails here.
                throw new NullReferenceException("PART_InheritedValueText not defined in the control template of MeasurementOverrideTextBox.");
            }

            // Redraws now because DisplayInheritedValue does nothing until the template part has
            // been found.
            RefreshDisplayText();
        }

        private void RefreshDisplayText()
        {
            if (this.Measurement != null)
            {
                var measurement = Measurement.Value;

                // No flag is raised here, so the new Text goes through OnTextChanged and is parsed
                // back into Measurement; a metric 12.7 shows as 12.7mm and re-parses to 13.
                FormatMeasurementAndSetText(measurement);
            }
            else
            {
                DisplayInheritedValue();
            }
        }

        private void DisplayInheritedValue()
        {
            var measurement = this.GetValue(InheritedValueProperty);

            // Before the template is applied, nothing happens.
            if (measurement == DependencyProperty.UnsetValue ||
                this.part_inheritedValueText == null)
            {
                return;
            }

            var args = FormatMeasurement((Double)measurement);

            this.part_inheritedValueText.Text = args.Text;
            // If Text held anything, clearing it runs OnTextChanged, which keeps Measurement null
            // and enters the Inherited state.
            this.Text = null;
        }

        private void FormatMeasurementAndSetText(Double measurementValue)
        {
            var args = FormatMeasurement(measurementValue);
            this.Text = args.Text;
        }

        /// <summary>
        /// Uses the current IsMetric and DisplayUnit and lets MeasurementUtils fill in the Text.
        /// </summary>
        private Measurement FormatMeasurement(Double measurementValue)
        {
            var args = new Measurement() 
            { 
                IsMetric = this.IsMetric, 
                Value = measurementValue,
                DisplayFormat = this.DisplayUnit 
            };
            MeasurementUtils.FormatMeasurement(args);
            return args;
        }

        public Boolean IsMetric
        {
            get => (Boolean)GetValue(IsMetricProperty);
            set => SetValue(IsMetricProperty, value);
        }

        private static void OnIsMetricChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementOverrideTextBox)d).RefreshDisplayText();
        }

        public String DisplayUnit
        {
            get => (String)this.GetValue(DisplayUnitProperty);
            set => this.SetValue(DisplayUnitProperty, value);
        }

        private static void OnDisplayUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementOverrideTextBox)d).RefreshDisplayText();
        }

        public Double? Measurement
        {
            get => (Double?)GetValue(MeasurementProperty);
            set => this.SetValue(MeasurementProperty, value);
        }

        public String Caption
        {
            get => (String)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public Double InheritedValue
        {
            get => (Double)GetValue(InheritedValueProperty);
            set => SetValue(InheritedValueProperty, value);
        }

        private static void OnInheritedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementOverrideTextBox)d).RefreshDisplayText();
        }
    }
}
