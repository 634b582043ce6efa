/*
 * Takes a snapshot of the current thread culture's currency and number separators, currency symbol
 * and currency decimal digits when the object is constructed, and exposes them as read-only
 * properties to COM callers. A later change to the thread culture does not update an instance that
 * already exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FendeVio.Core.Legacy
{
    [ComVisible(true)]
    [Guid("9B50B139-18F9-4663-A271-6D286A3F591A")]
    public class CurrencyCultureInfo
    {
        /// <summary>
        /// Example: under en-US this gives symbol "$", group separator "," and decimal separator
        /// ".", with 2 currency digits; under de-DE the decimal separator is ",".
        /// </summary>
        public CurrencyCultureInfo()
        {
            var numberFormat = Thread.CurrentThread.CurrentCulture.NumberFormat;

            CurrencyGroupSeparator = numberFormat.CurrencyGroupSeparator;
            CurrencySymbol = numberFormat.CurrencySymbol;
            CurrencyDecimalSeparator = numberFormat.CurrencyDecimalSeparator;
            CurrencyDecimalDigits = numberFormat.CurrencyDecimalDigits;
            NumberDecimalSeparator = numberFormat.NumberDecimalSeparator;
            NumberGroupSeparator = numberFormat.NumberGroupSeparator;
        }

        public string CurrencyGroupSeparator { get; private set; }

        public string NumberGroupSeparator { get; private set; }

        public string CurrencySymbol { get; private set; }

        public string CurrencyDecimalSeparator { get; private set; }

        public string NumberDecimalSeparator { get; private set; }

        public int CurrencyDecimalDigits { get; private set; }
    }
}
