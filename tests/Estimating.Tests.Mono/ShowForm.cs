/*
 * Commits a sample two-line quote against a local service started by Program.StartService, then
 * converts it to an order so the quote code opens its dialogs. When seconds is positive, a
 * WinForms timer started before the conversion fires while those dialogs run. It records whether
 * any open form was visible, prints each form and closes them all. The service is killed in the
 * finally block on every path, including the early return after a failed commit.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using OnlineQuotes_CALVOBEX;

namespace Estimating.Tests.Mono
{
    /// <summary>
    /// --show-form [seconds]: starts the stand-in service, commits a quote and converts it to an
    /// order, which shows OnlineQuotes_CALVOBEX's "Shipping Information" dialog (then, for card payment, the card
    /// dialog). With seconds, the open dialogs are listed and closed after that time (for Xvfb).
    /// </summary>
    internal static class ShowForm
    {
        public static int Run(int seconds)
        {
            Process service = null;
            bool shown = false;
            try
            {
                string baseUrl = Program.StartService(out service);
                Environment.SetEnvironmentVariable("CommitQuote_URL_CALVOBEX", baseUrl + "/apps/secure/commitquotetest/commitquote.asmx");
                Environment.SetEnvironmentVariable("CreditCard_URL", baseUrl + "/apps/secure/commitquotetest/creditcard.asmx");

                Quote quote = new Quote();
                quote.AccountNumber = "1234567890";
                quote.SiteID = 1;
                quote.AddLineItem("ALU-2000", 3, "Mullion", 1);
                quote.AddLineItem("GLZ-1450", 2, "Glass", 2);
                // Any code other than WBP_OQ_SUCCESS stops here with exit code 1, before any
                // dialog is shown.
                if (quote.CommitQuote(true) != Quote.ReturnCode.WBP_OQ_SUCCESS)
                {
                    Console.WriteLine("the quote was not committed: " + quote.LastErrorDescription);
                    return 1;
                }
                Console.WriteLine("quote " + quote.QuoteNumber + " committed, expires " + quote.Expiration.ToShortDateString());

                // The timer is created even when seconds is 0 so it can be disposed the same way,
                // but it is only started when seconds is positive.
                Timer timer = new Timer();
                if (seconds > 0)
                {
                    // Interval is in milliseconds, so 5 seconds gives 5000.
                    timer.Interval = seconds * 1000;
                    timer.Tick += delegate
                    {
                        // Stopped first so the closing runs only once.
                        timer.Stop();
                        foreach (Form form in Application.OpenForms)
                        {
                            shown = shown || form.Visible;
                            Console.WriteLine("shown: " + form.Text + " (" + form.Controls.Count + " controls)");
                        }
                        // Closes from the last index down, because a closed form leaves OpenForms
                        // and would shift a forward index.
                        for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                        {
                            Application.OpenForms[i].Close();
                        }
                    };
                    timer.Start();
                }

                // The second argument is true exactly when the timer runs; its tick is handled
                // only while messages are pumped, as they are during the dialogs this call shows.
                Quote.ReturnCode rc = quote.ConvertQuoteToOrder(quote.QuoteNumber, seconds > 0);
                timer.Dispose();
                Console.WriteLine("ConvertQuoteToOrder: " + rc + (quote.LastErrorDescription.Length > 0 ? " (" + quote.LastErrorDescription + ")" : ""));
                Console.Out.Flush();
                // Without a timeout the run passes whatever the conversion returned; with one, it
                // passes only if some open form was seen visible.
                return (seconds == 0 || shown) ? 0 : 1;
            }
            finally
            {
                if (service != null && !service.HasExited)
                {
                    service.Kill();
                    service.WaitForExit(5000);
                }
            }
        }
    }
}
