/*
 * Edits a length as text while exposing it as a number. Value and Text are both two-way dependency
 * properties. A change to Value rewrites Text as a fraction, and when the inner text box loses
 * focus its text is parsed back into Value. If parsing fails, the parser's message is shown. Text
 * also refuses any string the measurement parser cannot read.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Interaction logic for MeasurementTextBox.xaml
    /// </summary>
    public partial class MeasurementTextBox : UserControl
    {
        public MeasurementTextBox()
        {
            this.InitializeComponent();
        }

        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }

            set
            {
                SetValue(HeaderProperty, value);
            }
        }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(MeasurementTextBox));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        /// <summary>
        /// ValidateText is registered as the value validator, so WPF rejects any string for which
        /// it returns false instead of storing it; the default "0" passes the same check.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(MeasurementTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = "0",
                BindsTwoWayByDefault = true
            },
            ValidateText);

        private static bool ValidateText(object value)
        {
            string text = (string)value;

            // Any exception from the parser marks the text as invalid; the parsed number itself is
            // discarded here.
            try
            {
                FendeVio.Utilities.MeasurementParser.ParseMeasurement(text);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(MeasurementTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = 0.0d,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = ValueChangedCallback
            });

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeasurementTextBox mtb = (MeasurementTextBox)d;
            // Text is regenerated from Value each time Value changes, and this SetValue also
            // passes through ValidateText.
            d.SetValue(TextProperty, FendeVio.Utilities.MeasurementUtils.ToFraction(mtb.Value, false, 64, true));
        }

        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the parsed number differs from Value, the change callback rewrites the box's
                // text into fraction form.
                this.Value = FendeVio.Utilities.MeasurementParser.ParseMeasurement(this.TheTextBox.Text);
            }
            catch (Exception ex)
            {
                // On a parse failure Value keeps its old number and the parser's message is shown.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
