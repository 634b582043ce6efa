/*
 * Numeric entry box for grid cells. It parses typed text into the Value double when focus is lost
 * or Enter is pressed, and writes Value back into Text. Trailing inch marks and trailing 'm'
 * characters are stripped first. Accepted input is an optional minus sign followed by a decimal
 * number, a whole number, a fraction using '/' or '\', or a whole number, a space and a fraction.
 * Changing Value, or setting IsValid, raises the bubbling ValueChanged event and rewrites Text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using FendeVio.Models.Enums;

namespace FendeVio.Modules.Main.Controls
{
    public class ExtendedValueTextBoxForGrid : RadWatermarkTextBox
    {
        static ExtendedValueTextBoxForGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedValueTextBoxForGrid),
                new FrameworkPropertyMetadata(typeof(ExtendedValueTextBoxForGrid)));
            // Class handlers run for every instance, so parsing on focus loss and committing on
            // Enter need no per-instance wiring.
            EventManager.RegisterClassHandler(typeof(ExtendedValueTextBoxForGrid), LostFocusEvent, new RoutedEventHandler(OnLostFocus));
            EventManager.RegisterClassHandler(typeof(ExtendedValueTextBoxForGrid), KeyDownEvent, new KeyEventHandler(OnKeyDown));
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ExtendedValueTextBoxForGrid), new PropertyMetadata(0.0, (d, e) => ((ExtendedValueTextBoxForGrid)d).OnValueChanged()));

        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(MeasurementsEnum), typeof(ExtendedValueTextBoxForGrid), new PropertyMetadata(default(MeasurementsEnum)));

        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(ExtendedValueTextBoxForGrid), new PropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtendedValueTextBoxForGrid));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set
            {
                // When the value is unchanged, SetValue fires no change callback, so
                // OnValueChanged is called here instead; setting 2.0 over 2.0 still raises
                // ValueChanged and resets Text to "2".
                bool unchanged = Value.Equals(value);
                SetValue(ValueProperty, value);
                if (unchanged)
                {
                    OnValueChanged();
                }
            }
        }
        public MeasurementsEnum Unit
        {
            get => (MeasurementsEnum)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }
        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set
            {
                SetValue(IsValidProperty, value);
                OnValueChanged();
            }
        }

        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as ExtendedValueTextBoxForGrid;
            // Reads the text of the inner TextBox that lost focus, which is the event's original
            // source.
            string txt = (e.OriginalSource as TextBox).Text;
            if (txt.EndsWith("\""))
            {
                txt = txt.TrimEnd('"');
            }

            if (txt.EndsWith("mm"))
            {
                // TrimEnd removes every trailing 'm', so "25mm" becomes "25".
                txt = txt.TrimEnd('m', 'm');
            }

            if (!String.IsNullOrEmpty(txt))
            {
                // The fraction pattern also matches plain integers, so "12" goes to
                // FractStrToDouble while "12.5" matches only the decimal pattern; text matching
                // neither pattern leaves Value unchanged.
                Regex re = new Regex(@"^-?(\d+([\/]|[\\])\d+|\d+(\s\d+([\/]|[\\])\d+)?)$");
                Match match = re.Match(txt);
                Regex re2 = new Regex(@"^-?\d+(\.\d+)?$");
                Match match2 = re2.Match(txt);
                Utils.Fract fractObj = new Utils.Fract();
                if (match.Success)
                {
                    textBox.Value = fractObj.FractStrToDouble(txt, 0);
                }
                else if (match2.Success)
                {
                    // InvariantCulture makes '.' the decimal separator whatever the user's
                    // culture.
                    textBox.Value = double.Parse(txt, CultureInfo.InvariantCulture);
                }
            }
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            ExtendedValueTextBoxForGrid textBox = sender as ExtendedValueTextBoxForGrid;
            var parent = FocusManager.GetFocusScope(textBox);
            // Runs the text box's own key handling first, so the key is processed before Enter
            // clears focus.
            textBox.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                // Clearing logical and keyboard focus on Enter triggers the lost-focus parsing,
                // which commits the typed value.
                FocusManager.SetFocusedElement(parent, null);
                Keyboard.ClearFocus();
            }
        }

        private void OnValueChanged()
        {
            var eventArgs = new RoutedEventArgs(ValueChangedEvent);
            RaiseEvent(eventArgs);
            // Text is rebuilt from Value using the current culture's formatting, replacing
            // whatever was typed.
            Text = Value.ToString();
        }
    }

}
