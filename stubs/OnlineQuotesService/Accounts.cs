// Stand-in for the supplier's online-quote web services: the customer accounts and the price list
// it answers from (section "OnlineQuotes" of appsettings.json, or any configuration source).
namespace OnlineQuotesService;

public sealed class Account
{
    public string Cust { get; set; } = "";
    public string Name1 { get; set; } = "";
    public string Name2 { get; set; } = "";
    public string Addr1 { get; set; } = "";
    public string Addr2 { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public string Zip4 { get; set; } = "";
    public string Country { get; set; } = "";
    public string Contact { get; set; } = "";
    public string Email { get; set; } = "";
    public string Phone { get; set; } = "";
    public string ShipCode { get; set; } = "";
    public string AccType { get; set; } = "";
    public string Branch { get; set; } = "";
    public string Currency { get; set; } = "";
}

public sealed class OnlineQuotesOptions
{
    /// <summary>The key phrase the clients encrypt the lookup credentials with.</summary>
    public string KeyPhrase { get; set; } = "";

    /// <summary>The service password the clients send inside the encrypted credentials.</summary>
    public string Password { get; set; } = "";

    /// <summary>How far the credentials' timestamp may be from this machine's clock.</summary>
    public int MaxClockSkewMinutes { get; set; } = 5;

    public int QuoteValidDays { get; set; } = 30;

    public List<Account> Accounts { get; set; } = new();

    /// <summary>Unit price by product; a product not listed is a custom item.</summary>
    public Dictionary<string, double> Prices { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public Account? Find(string? number) =>
        string.IsNullOrWhiteSpace(number) ? null
        : Accounts.FirstOrDefault(a => string.Equals(a.Cust, number.Trim(), StringComparison.OrdinalIgnoreCase));
}
