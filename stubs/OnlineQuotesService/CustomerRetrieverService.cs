// Stand-in for the supplier's CustomerRetriever web service: LookupCustomer(AuthCode, Lookup).
// AuthCode is "nnnnnnn~PASSWORD~<UTC time, format u>" encrypted with ElraVan.Crypto, as
// Customer.LookupCustomer (OnlineQuotesObjectsLibrary_CALVOBEX) sends it; the stand-in decrypts it with the configured key phrase.
using System.Globalization;
using ElraVan;

namespace OnlineQuotesService;

public sealed class CustomerRetrieverService(OnlineQuotesOptions options)
{
    public CommitQuoteCustomer LookupCustomer(string authCode, string lookup)
    {
        if (!Authorized(authCode))
        {
            return new CommitQuoteCustomer { LastError = CustomerReturnCode.UnauthorizedRequest };
        }
        if (string.IsNullOrWhiteSpace(lookup))
        {
            return new CommitQuoteCustomer { LastError = CustomerReturnCode.MalformedRequest };
        }

        var account = options.Find(lookup);
        if (account == null)
        {
            return new CommitQuoteCustomer { Cust = lookup.Trim(), LastError = CustomerReturnCode.NotFound };
        }

        return new CommitQuoteCustomer
        {
            Addr1 = account.Addr1, Addr2 = account.Addr2, City = account.City, Contact = account.Contact,
            Country = account.Country, Cust = account.Cust, Name1 = account.Name1, Name2 = account.Name2,
            Phone = account.Phone, State = account.State, Zip = account.Zip, Zip4 = account.Zip4,
            ShipCode = account.ShipCode, AccType = account.AccType, LastError = CustomerReturnCode.OK,
        };
    }

    private bool Authorized(string authCode)
    {
        if (string.IsNullOrEmpty(options.KeyPhrase) || string.IsNullOrEmpty(options.Password)) return false;

        var crypto = new Crypto { KeyPhrase = options.KeyPhrase };
        var plain = crypto.Decrypt(authCode);
        if (plain == null) return false;

        var parts = plain.Split('~');
        if (parts.Length != 3) return false;
        if (parts[0].Length != 7 || !parts[0].All(char.IsDigit)) return false;
        if (parts[1] != options.Password) return false;
        if (!DateTime.TryParseExact(parts[2], "u", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var sent)) return false;

        return Math.Abs((DateTime.UtcNow - sent).TotalMinutes) <= options.MaxClockSkewMinutes;
    }
}
