// Stand-in for the supplier's CommitQuote web service: prices and numbers quotes, keeps them in
// memory for status, cancel and convert-to-order, answers the shipping look-ups and checks. An order
// paid by card is declined (billing); only open-account and COD orders are taken.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace OnlineQuotesService;

public sealed class CommitQuoteService(OnlineQuotesOptions options)
{
    public const string Open = "Open";
    public const string Cancelled = "Cancelled";
    public const string Ordered = "Ordered";

    private readonly ConcurrentDictionary<string, Quote> quotes = new(StringComparer.OrdinalIgnoreCase);
    private int lastNumber = 5000000;

    public ApplicationID SetTakenBy(string callingApp) =>
        Enum.TryParse<ApplicationID>(callingApp, true, out var id) ? id : ApplicationID.NotListed;

    public Quote ProcessQuote(Quote? quote, string applicationExe)
    {
        if (quote == null) return new Quote { LastErrorDescription = "No quote was sent." };

        var account = options.Find(quote.AccountNumber);
        if (account == null && !quote.IsInternalAccount)
        {
            return Error(quote, $"Account {quote.AccountNumber} was not found.");
        }
        var lines = quote.LineItems ?? [];
        if (lines.Length == 0)
        {
            return Error(quote, "The quote has no line items.");
        }

        foreach (var line in lines)
        {
            if (line.Quantity <= 0)
            {
                line.LastError = LineReturnCode.liInvalidQuantity;
                return Error(quote, $"Line {line.AppLineNumber} ({line.Product}): the quantity must be greater than zero.");
            }
            if (!line.HasCalculatedPrice)
            {
                if (line.Product != null && options.Prices.TryGetValue(line.Product, out var price))
                {
                    line.Price = price;
                    line.HasCalculatedPrice = true;
                }
                else
                {
                    line.Price = 0;
                    line.IsCustom = true;
                }
                line.Total = Math.Round(line.Price * line.Quantity, 2);
            }
            else if (line.Total == 0)
            {
                line.Total = Math.Round(line.Price * line.Quantity, 2);
            }
            line.ExtPrice = (decimal)line.Total;
            line.LastError = LineReturnCode.liOK;
        }

        var today = DateTime.Today;
        quote.QuoteNumber = Interlocked.Increment(ref lastNumber).ToString();
        quote.QuoteDate = Soap.Day(today);
        quote.Expiration = today.AddDays(options.QuoteValidDays);
        quote.Status = Open;
        quote.Application ??= applicationExe;
        quote.EnteredBy = string.IsNullOrEmpty(quote.EnteredBy) ? "CALVOBEX" : quote.EnteredBy;
        quote.HasCustomItems = lines.Any(l => l.IsCustom);
        quote.SalesAmount = lines.Sum(l => (decimal)l.Total);
        quote.LastErrorDescription = "";
        if (account != null)
        {
            quote.AccType = string.IsNullOrEmpty(quote.AccType) ? account.AccType : quote.AccType;
            quote.ShpName ??= account.Name1;
            quote.ContactName ??= account.Contact;
            quote.EmailAddress ??= account.Email;
            quote.Address1 ??= account.Addr1;
            quote.Address2 ??= account.Addr2;
            quote.City ??= account.City;
            quote.State ??= account.State;
            quote.Zip ??= account.Zip;
            quote.Phone ??= account.Phone;
            quote.ShipCode ??= account.ShipCode;
            quote.ShpBranch ??= account.Branch;
        }

        quotes[quote.QuoteNumber] = quote;
        return Copy(quote, headerOnly: false);
    }

    public Quote QuoteStatus(string quoteNo, bool headerOnly) =>
        quotes.TryGetValue(quoteNo.Trim(), out var quote)
            ? Copy(quote, headerOnly)
            : new Quote { LastErrorDescription = $"Quote {quoteNo} was not found." };

    public Quote CancelQuote(string quoteNo, string loginName)
    {
        if (!quotes.TryGetValue(quoteNo.Trim(), out var quote))
        {
            return new Quote { LastErrorDescription = $"Quote {quoteNo} was not found." };
        }
        if (quote.Status == Ordered)
        {
            return Error(Copy(quote, false), $"Quote {quoteNo} has been ordered and cannot be cancelled.");
        }
        quote.Status = Cancelled;
        return Copy(quote, headerOnly: false);
    }

    public Order ConvertQuoteToOrder(SoapCall call)
    {
        var quoteNo = call.Text("QuoteNo").Trim();
        if (!quotes.TryGetValue(quoteNo, out var quote))
        {
            return new Order { ErrorDescription = $"Quote {quoteNo} was not found." };
        }
        if (quote.Status != Open)
        {
            return new Order { ErrorDescription = $"Quote {quoteNo} is {quote.Status?.ToLowerInvariant()}.", Expiration = quote.Expiration };
        }
        if (quote.Expiration < DateTime.Today)
        {
            return new Order { ErrorDescription = $"Quote {quoteNo} has expired.", Expiration = quote.Expiration };
        }
        if (call.Text("ccNumber").Length > 0 || call.Text("AccType") == "CBC")
        {
            return new Order { ErrorDescription = CreditCardService.DeclinedText, Expiration = quote.Expiration };
        }
        var shipMessage = CheckShipping(call.Text("City"), call.Text("State"), call.Text("Zip"), quote.AccountNumber ?? "");
        if (shipMessage.Length > 0)
        {
            return new Order { ErrorDescription = shipMessage, Expiration = quote.Expiration };
        }

        quote.Status = Ordered;
        quote.ShpName = call.Text("Name1");
        quote.ContactName = call.Text("ContactName");
        quote.EmailAddress = call.Text("EmailAddress");
        quote.Address1 = call.Text("Address1");
        quote.Address2 = call.Text("Address2");
        quote.City = call.Text("City");
        quote.State = call.Text("State");
        quote.Zip = call.Text("Zip");
        quote.PONumber = call.Text("PONumber");
        quote.ShipCode = call.Text("ShipCode");
        quote.ShipMsg = call.Text("ShipMsg");
        quote.Payment = call.Text("AccType");
        return new Order { OrderNo = "O" + quote.QuoteNumber, Expiration = quote.Expiration, ErrorDescription = "", IsInReview = quote.HasCustomItems };
    }

    public Contact? GetContact(string loginName) =>
        options.Find(loginName) is { } a ? new Contact { ContactName = a.Contact, EmailAddress = a.Email } : null;

    /// <summary>The account's ship-to; an unknown account gets an empty record (the forms read its fields).</summary>
    public ShipInfo GetShipInfo(string accountNum)
    {
        var a = options.Find(accountNum);
        if (a == null) return new ShipInfo();
        return new ShipInfo
        {
            Name1 = a.Name1, Contact = a.Contact, EmailAddress = a.Email, Address1 = a.Addr1, Address2 = a.Addr2,
            City = a.City, State = a.State, Zip = a.Zip, ShipVia = a.ShipCode, AccType = a.AccType,
            Country = a.Country, Branch = a.Branch, Currency = a.Currency,
        };
    }

    /// <summary>"" when the ship-to can be served, else the message the shipping dialog shows.</summary>
    public string CheckShipping(string city, string state, string zip, string accNumber)
    {
        if (options.Find(accNumber) == null) return $"Account {accNumber} was not found.";
        if (string.IsNullOrWhiteSpace(city)) return "Please enter the ship-to city.";
        if (!Regex.IsMatch(state.Trim(), "^[A-Za-z]{2}$")) return "Please enter the two-letter ship-to state or province.";
        if (!Regex.IsMatch(zip.Trim(), @"^(\d{5}(-\d{4})?|[A-Za-z]\d[A-Za-z] ?\d[A-Za-z]\d)$")) return "Please enter a valid ship-to zip or postal code.";
        return "";
    }

    /// <summary>Checks the card details only (number, expiry, CVV); no charge is made here.</summary>
    public string CheckBankCardInfo(string ccType, string ccNumber, string cvv, string billingZip, string nameOnCC, string month, string year)
    {
        var digits = ccNumber.Replace(" ", "").Replace("-", "");
        if (digits.Length < 13 || digits.Length > 19 || !digits.All(char.IsDigit) || !Luhn(digits))
            return "The credit card number is not valid.";
        if (!int.TryParse(month, out var mm) || !int.TryParse(year, out var yy) || mm < 1 || mm > 12)
            return "Please select the expiration date.";
        var now = DateTime.Today;
        if (yy < now.Year || (yy == now.Year && mm < now.Month))
            return "The credit card has expired.";
        if (!ccType.Contains("PELDAVEL", StringComparison.OrdinalIgnoreCase) && !Regex.IsMatch(cvv.Trim(), @"^\d{3,4}$"))
            return "The CVV number is not valid.";
        if (string.IsNullOrWhiteSpace(billingZip)) return "Please enter the billing zip code.";
        if (string.IsNullOrWhiteSpace(nameOnCC)) return "Please enter the name on the card.";
        return "";
    }

    private static bool Luhn(string digits)
    {
        var sum = 0;
        for (var i = 0; i < digits.Length; i++)
        {
            var d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        return sum % 10 == 0;
    }

    private static Quote Error(Quote quote, string message)
    {
        quote.LastErrorDescription = message;
        return quote;
    }

    private static readonly XmlSerializer QuoteSerializer = new(typeof(Quote));

    /// <summary>A copy, so later changes to the kept quote do not alter what was sent.</summary>
    private static Quote Copy(Quote quote, bool headerOnly)
    {
        using var buffer = new MemoryStream();
        QuoteSerializer.Serialize(buffer, quote);
        buffer.Position = 0;
        var copy = (Quote)QuoteSerializer.Deserialize(buffer)!;
        if (headerOnly) copy.LineItems = null;
        return copy;
    }
}
