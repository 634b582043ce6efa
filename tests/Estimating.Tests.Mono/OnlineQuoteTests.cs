using System;
using System.Collections.Generic;
using OnlineQuotes_CALVOBEX;
using OnlineQuotes_CALVOBEX.CreditCard;
using OnlineQuotesObjectsLibrary_CALVOBEX;

namespace Estimating.Tests.Mono
{
    /// <summary>
    /// The jobs of OnlineQuotesObjectsLibrary_CALVOBEX and OnlineQuotes_CALVOBEX against the stand-in service: customer lookup, commit of a quote,
    /// card payment.
    /// </summary>
    internal static class OnlineQuoteTests
    {
        private const string Account = "1234567890";

        /// <summary>
        /// An iterator, so each pair is built only as the caller enumerates. The card test is
        /// wrapped in a delegate so that it takes baseUrl and still fits the parameterless Action
        /// shape.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, Action>> All(string baseUrl)
        {
            yield return Test("CustomerLookupReturnsTheCustomer", CustomerLookupReturnsTheCustomer);
            yield return Test("InternalLookupOfAnUnknownAccountIsNotFound", InternalLookupOfAnUnknownAccountIsNotFound);
            yield return Test("InternalLookupAfterAnUnknownAccountFindsTheNextCustomer", InternalLookupAfterAnUnknownAccountFindsTheNextCustomer);
            yield return Test("QuoteWithTwoLinesCommitsWithTheServicePrices", QuoteWithTwoLinesCommitsWithTheServicePrices);
            yield return Test("LineWithoutQuantityIsRefused", LineWithoutQuantityIsRefused);
            yield return Test("ShipToIsCheckedAndCompletedByTheService", ShipToIsCheckedAndCompletedByTheService);
            yield return Test("CardPaymentIsDeclined", delegate { CardPaymentIsDeclined(baseUrl); });
            yield return Test("TestModeCardFormDoesNotCallTheLiveCardService", TestModeCardFormDoesNotCallTheLiveCardService);
            yield return Test("EachCardTypeOfTheFormHasItsCode", EachCardTypeOfTheFormHasItsCode);
        }

        private static void CustomerLookupReturnsTheCustomer()
        {
            Customer customer = new Customer();
            // Initialize is called with the account before LookupCustomer, and both return codes
            // are checked.
            Equal(Customer.ReturnCode.cOK, customer.Initialize(Account), "Initialize");

            Equal(Customer.ReturnCode.cOK, customer.LookupCustomer(Account), "LookupCustomer");

            Equal("Example Glass Co", customer.CompanyName, "CompanyName");
            Equal("Springfield", customer.City, "City");
            Equal(Account, customer.CustomerNumber, "CustomerNumber");
        }

        private static void InternalLookupOfAnUnknownAccountIsNotFound()
        {
            Customer customer = new Customer();
            // Initialized with an identifier other than the account; this return code is not
            // checked.
            customer.Initialize("PELDAVEL123");

            Equal(Customer.ReturnCode.cNotFound, customer.LookupCustomer("9999999999"), "LookupCustomer");
        }

        private static void InternalLookupAfterAnUnknownAccountFindsTheNextCustomer()
        {
            Customer customer = new Customer();
            customer.Initialize("PELDAVEL123");
            // The failing lookup runs first and its result is ignored. The next lookup on the same
            // object must still succeed, so a not-found must leave the customer usable.
            customer.LookupCustomer("9999999999");

            Equal(Customer.ReturnCode.cOK, customer.LookupCustomer(Account), "LookupCustomer");
            Equal("Example Glass Co", customer.CompanyName, "CompanyName");
        }

        private static void QuoteWithTwoLinesCommitsWithTheServicePrices()
        {
            Quote quote = new Quote();
            quote.AccountNumber = Account;
            quote.SiteID = 1;
            quote.JobName = "Lobby storefront";
            // No prices are passed here; the service supplies them at commit.
            Equal(Quote.ReturnCode.WBP_OQ_SUCCESS, quote.AddLineItem("ALU-2000", 3, "Mullion", 1), "AddLineItem 1");
            Equal(Quote.ReturnCode.WBP_OQ_SUCCESS, quote.AddLineItem("GLZ-1450", 2, "Glass", 2), "AddLineItem 2");

            // Arguments are evaluated left to right, so LastErrorDescription is read after
            // CommitQuote and carries the service's reason when the commit fails.
            Equal(Quote.ReturnCode.WBP_OQ_SUCCESS, quote.CommitQuote(true), "CommitQuote (" + quote.LastErrorDescription + ")");

            True(quote.QuoteNumber.Length >= 6, "a quote number");
            True(quote.Expiration > DateTime.Today, "an expiration date");
            Equal(2, quote.LineItems.Length, "lines");
            // Prices follow the order the lines were added: 41.25 for ALU-2000 and 12.80 for
            // GLZ-1450.
            Equal(41.25, quote.LineItems[0].Price, "price of line 1");
            Equal(12.80, quote.LineItems[1].Price, "price of line 2");
        }

        private static void LineWithoutQuantityIsRefused()
        {
            Quote quote = new Quote();

            // A quantity of 0 is refused and adds no line. The three-argument call relies on the
            // fourth parameter's default.
            Equal(Quote.ReturnCode.WBP_OQ_INVALID_LINE_ITEM, quote.AddLineItem("ALU-2000", 0, "Mullion"), "AddLineItem");
            Equal(0, quote.LineItems.Length, "lines");
        }

        /// <summary>
        /// The shipping dialog's OK: the service checks the ship-to and gives branch and currency.
        /// </summary>
        private static void ShipToIsCheckedAndCompletedByTheService()
        {
            ShipForm form = new ShipForm(false, Account);
            form.setShipInfo(ShipForm.InfoType.itAccount, "Example Glass Co", "Pat Example", "pat@glass.example",
                "100 Main Street", "", "Springfield", "IL", "62701", "UP", "");
            // setShipInfo fills the account address set, and selectShipInfo makes it the one that
            // OK submits.
            form.selectShipInfo(ShipForm.InfoType.itAccount);

            // The click handler is called directly with a null sender, so no window has to be
            // shown.
            form.btnOK_Click(null, EventArgs.Empty);

            // Every field checked after the status is filled from the service's answer, not from
            // the entered address.
            Equal(ShipForm.ReturnCode.sfOK, form.m_Status, "status");
            Equal("01", form.m_Branch, "branch");
            Equal("USD", form.m_Currency, "currency");
            Equal("UP", form.m_ShipCode, "ship code");
            Equal("OPEN", form.m_AccTypeCode, "payment terms");
            form.Dispose();
        }

        /// <summary>
        /// The card authorisation as CreditCardForm sends it; only "100" is accepted there.
        /// </summary>
        private static void CardPaymentIsDeclined(string baseUrl)
        {
            creditcard card = new creditcard();
            // The card service address comes from the environment, as the card form reads it.
            card.Url = Environment.GetEnvironmentVariable("CreditCard_URL");
            CCObj payment = new CCObj();
            payment.cust = Account;
            payment.cardType = "Visa";
            payment.cardNum = "4111111111111111";
            payment.cvv = "123";
            payment.ccMonth = "12";
            // An expiry year one past the current year keeps the card from being refused as
            // expired.
            payment.ccYear = (DateTime.Today.Year + 1).ToString();
            payment.orderTot = 149.35;

            CCRequestInfo answer = card.Authorize(payment);

            // The code is trimmed before the comparison, so padding around "100" would still count
            // as accepted.
            True(answer.m_ErrorCode.Trim() != "100", "the authorisation is declined");
            True(answer.m_ErrorCodeDesc.Length > 0, "a reason is given");
        }

        /// <summary>
        /// With TEST_OQ=true and no CreditCard_URL, the card form's first call (the stored card) goes to
        /// the test card service; the calls are caught before they leave the machine.
        /// </summary>
        private static void TestModeCardFormDoesNotCallTheLiveCardService()
        {
            // The current value is saved so that the finally block can restore it after the test
            // clears it.
            string cardUrl = Environment.GetEnvironmentVariable("CreditCard_URL");
            List<Uri> calls = new List<Uri>();
            // Every WebRequest to this prefix is now created by RecordingRequests, which records
            // the address and throws, so the request never leaves the machine.
            System.Net.WebRequest.RegisterPrefix("https://www.quotes.example/", new RecordingRequests(calls));
            Environment.SetEnvironmentVariable("CreditCard_URL", null);
            Environment.SetEnvironmentVariable("TEST_OQ", "true");
            try
            {
                OnlineQuotes_CALVOBEX.commitquote.Quote quote = new OnlineQuotes_CALVOBEX.commitquote.Quote();
                quote.AccountNumber = Account;
                // Building the form makes its first call, the one for the stored card; the form is
                // disposed immediately.
                new CreditCardForm(false, null, quote).Dispose();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEST_OQ", null);
                Environment.SetEnvironmentVariable("CreditCard_URL", cardUrl);
            }

            Equal(1, calls.Count, "calls");
            // The live path segment must not appear, so the call went to the test address.
            True(!calls[0].AbsolutePath.Contains("/commitquote8/"), "a test address, not " + calls[0]);
        }

        private sealed class RecordingRequests : System.Net.IWebRequestCreate
        {
            private readonly List<Uri> calls;

            public RecordingRequests(List<Uri> calls)
            {
                this.calls = calls;
            }

            public System.Net.WebRequest Create(Uri uri)
            {
                calls.Add(uri);
                // Throwing a WebException makes the form see an ordinary network failure instead
                // of a different exception type.
                throw new System.Net.WebException("not sent: " + uri);
            }
        }

        /// <summary>
        /// The card types as CreditCardForm's list offers them, turned into the code the card
        /// record is sent with.
        /// </summary>
        private static void EachCardTypeOfTheFormHasItsCode()
        {
            // In these four cases the code is the first letter of the card name as the form lists
            // it.
            Equal("A", CreditCardForm.GetCardType("American Express"), "American Express");
            Equal("V", CreditCardForm.GetCardType("Visa"), "Visa");
            Equal("D", CreditCardForm.GetCardType("Discover"), "Discover");
            Equal("M", CreditCardForm.GetCardType("MasterCard"), "MasterCard");
        }

        private static KeyValuePair<string, Action> Test(string name, Action body)
        {
            return new KeyValuePair<string, Action>(name, body);
        }

        private static void Equal<T>(T expected, T actual, string what)
        {
            // The default comparer compares doubles exactly, so the service's prices must match
            // 41.25 and 12.80 bit for bit.
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
                throw new Exception(what + ": expected " + expected + ", got " + actual);
        }

        private static void True(bool condition, string what)
        {
            if (!condition) throw new Exception("expected " + what);
        }
    }
}
