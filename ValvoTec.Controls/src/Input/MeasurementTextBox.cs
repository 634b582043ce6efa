/*
 * Text box bound to a nullable length in Measurement, which converts between typed text and the
 * number through MeasurementUtils in both directions. Two private flags stop a Measurement change
 * from re-parsing the text it just wrote, and stop a text change from reformatting what the user
 * is typing. AllowNull decides whether blank text means null or an invalid entry, and whether an
 * empty control starts at null or zero. On losing focus without a validation error, and when
 * IsMetric or DisplayUnit changes, the value is rounded to a 1/32 step and the text is rewritten.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ValvoTec.Controls.Input
{
    public class MeasurementTextBox : TextBox
    {
        /// <summary>
        /// A plain property with no change handling; it is read at initialization and on every text
        /// change.
        /// </summary>
        public Boolean AllowNull { get; set; }

        private Boolean isMeasurementChanging = false;

        private Boolean isTextChanging = false;

        #region DependencyProperties
        /// <summary>
        /// A change only reformats the display; the stored number is not converted between units.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register("IsMetric", typeof(Boolean),
            typeof(MeasurementTextBox), new PropertyMetadata(false, OnIsMetricChanged));

        public static readonly DependencyProperty DisplayUnitProperty = DependencyProperty.Register("DisplayUnit",
          typeof(String), typeof(MeasurementTextBox), new PropertyMetadata("Decimal", OnDisplayUnitChanged));

        /// <summary>
        /// Measurement updates on each parsed keystroke, but unless the binding sets its own
        /// trigger, the binding pushes it to the source only when focus is lost.
        /// </summary>
        public static readonly DependencyProperty MeasurementProperty = DependencyProperty.Register("Measurement",
            typeof(Double?), typeof(MeasurementTextBox),
            new FrameworkPropertyMetadata(MeasurementPropertyChanged)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

        /// <summary>
        /// Neither Caption nor Placeholder has a callback, and this class reads neither.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(String),
            typeof(MeasurementTextBox), new PropertyMetadata("Metric"));

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register("Placeholder", typeof(string), typeof(MeasurementTextBox));
        #endregion

        static MeasurementTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MeasurementTextBox), new FrameworkPropertyMetadata(typeof(MeasurementTextBox)));
            TextBox.TextProperty.OverrideMetadata(typeof(MeasurementTextBox), new FrameworkPropertyMetadata(null));
        }

        private static void MeasurementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementTextBox)d).HandleInitializedChanged();
        }

        /// <summary>
        /// Formats a new Measurement into Text, honouring IsMetric.
        /// </summary>
        private void HandleInitializedChanged()
        {
            // prevent circular changes
            if (isTextChanging)
            {
                return;
            }

            // Raised so that the Text assignment below makes OnTextChanged return early instead of
            // parsing it back.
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
                    Text = args.Text;
                }
                else
                {                    
                    // Because this runs under the flag, the cleared text is not checked against
                    // AllowNull.
                    Text = null;
                }
            }
            catch (Exception)
            {
                // A formatting failure is swallowed and Text keeps its old content.
                return;
            }
            finally
            {
                isMeasurementChanging = false;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // if text is empty, set a starting value
            // only on init to prevent overriding user-inputted nulls
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                // Assigning 0.0 formats immediately through the change callback, so with the
                // default Decimal unit an empty control shows 0" in imperial mode and 0mm in
                // metric mode.
                if (AllowNull) { this.Measurement = null; }
                else { this.Measurement = 0.0; }
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (isMeasurementChanging)
            { 
                return;
            }

            isTextChanging = true;

            // if text is empty and nulls are allowed, set the value to null
            try
            {
                // With AllowNull false, blank text falls through to the parsers, which throw on an
                // empty string, so it is marked invalid instead of becoming zero.
                if (string.IsNullOrWhiteSpace(this.Text) && AllowNull)
                {
                    this.Measurement = null;
                } 
                else
                {
                    if (IsMetric)
                    {
                        // Inch or foot input is accepted here too and converted to whole
                        // millimetres, so 1" becomes 25.
                        var measurement = MeasurementUtils.ParseToMillimeters(this.Text);
                        this.Measurement = measurement.Value;
                    }
                    else
                    {
                        var measurement = MeasurementUtils.ParseToInchesMeasurement(this.Text);
                        this.Measurement = measurement.Value;
                    }

                    // Only the parse branch clears an earlier error mark; the null branch leaves
                    // any mark in place.
                    if (this.GetBindingExpression(MeasurementProperty) != null)
                    {
                        System.Windows.Controls.Validation.ClearInvalid(this.GetBindingExpression(MeasurementProperty));
                    }
                }
            }
            catch (Exception)
            {
                // Parsing threw before the assignment, so Measurement keeps its last value.
                var dataError = new DataErrorValidationRule();
                if (this.GetBindingExpression(MeasurementProperty) != null)
                {
                    var err = new ValidationError(dataError, this.GetBindingExpression(MeasurementProperty));
                    err.ErrorContent = "This is not a valid input";
                    System.Windows.Controls.Validation.MarkInvalid(this.GetBindingExpression(MeasurementProperty), err);
                }
                // ignore
                return;
            }
            finally
            {
                // end process, ready for future updates
                isTextChanging = false;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            var tb = this;
            // Queued so that the selection is made after the focus handling completes.
            Dispatcher.BeginInvoke(() =>
            {
                tb.SelectAll();
            });

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Text with an error stays as typed.
            if (!System.Windows.Controls.Validation.GetHasError(this))
            {
                RefreshDisplayText();
            }
            base.OnLostFocus(e);
        }

        private void RefreshDisplayText()
        {
            if (this.Measurement != null)
            { 
                // Rounds first, so 2.51 inches becomes 80/32 = 2.5. No flag is raised, so this
                // assignment also runs HandleInitializedChanged, and the Text set below is parsed
                // again by OnTextChanged. The rounding also applies in millimetres, where 12.7
                // becomes 12.6875 and the text 12.6875mm re-parses to 13.
                this.Measurement = RoundTo32nd(this.Measurement.Value);
                var measurement = new Measurement()
                {
                    IsMetric = this.IsMetric,
                    Value = (Double)Measurement,
                    DisplayFormat = this.DisplayUnit
                };

                MeasurementUtils.FormatMeasurement(measurement);
                this.Text = measurement.Text;
            } else
            {
                this.Text = null;
            }
        }

        public Boolean IsMetric
        {
            get => (Boolean)GetValue(IsMetricProperty);
            set => SetValue(IsMetricProperty, value);
        }

        private static void OnIsMetricChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementTextBox)d).RefreshDisplayText();
        }

        public String DisplayUnit
        {
            get => (String)GetValue(DisplayUnitProperty);
            set => SetValue(DisplayUnitProperty, value);
        }

        private static void OnDisplayUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeasurementTextBox)d).RefreshDisplayText();
        }

        public Double? Measurement
        {
            get => (Double?)GetValue(MeasurementProperty);
            set => SetValue(MeasurementProperty, value);
        }

        public String Caption
        {
            get => (String)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public String Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        private static Double RoundTo32nd(Double value)
        {
            // Zero is returned directly; other values go to the nearest 1/32 with halves rounded
            // away from zero, so 0.015625 becomes 0.03125 and -0.015625 becomes -0.03125.
            return value == 0.0 ? 0.0 : Math.Round(value * 32.0, MidpointRounding.AwayFromZero) / 32.0;
        }
    }
}
