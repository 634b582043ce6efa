/*
 * Formats a decimal amount as currency text using the current thread culture, with its currency
 * symbol replaced by one chosen from a vendor. The first bound value is the amount and the second
 * is the vendor.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace FendeVio.Modules.Main.Converters
{
    public class CurrencyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Cloning gives a writable copy, so changing the symbol leaves the thread's own
            // culture unchanged. Separators and the number pattern still come from that culture.
            var currency = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            var vendor = values[1] as FendeVio.Models.Vendor;

            // Without a vendor in the second slot, the amount is passed through exactly as bound,
            // with no formatting.
            if (vendor == null)
            {
                return values[0];
            }

            string s;

            // Any code not listed, including a null code, falls back to the dollar sign.
            switch (vendor.CurrencyCode)
            {
                case "USD":
                case "CAD":
                case "NZD":
                case "AUD":
                case "MXN":
                    s = "$";
                    break;
                case "GBP":
                    s = "£";
                    break;
                case "EUR":
                    s = "€";
                    break;
                default:
                    s = "$";
                    break;
            }

            currency.NumberFormat.CurrencySymbol = s;

            if (values[0] == DependencyProperty.UnsetValue || values[0] == null)
            {
                return null;
            }

            var b = values[0] as decimal?;
            // For example, 1234.5m under an en-US thread culture with vendor code GBP gives
            // £1,234.50. A value that is not a decimal is shown through its own ToString.
            return b.HasValue ? b.Value.ToString("C", currency) : values[0].ToString();
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
