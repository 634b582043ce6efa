// Stand-in for the supplier's online-quote web services (CustomerRetriever, CommitQuote,
// creditcard). Any path answers (the clients post to .../customerretriever.asmx,
// .../commitquote.asmx, .../creditcard.asmx); the operation is the SOAP body's wrapper element.
// Start: dotnet OnlineQuotesService.dll --urls http://127.0.0.1:PORT
using OnlineQuotesService;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var options = builder.Configuration.GetSection("OnlineQuotes").Get<OnlineQuotesOptions>() ?? new OnlineQuotesOptions();

var customers = new CustomerRetrieverService(options);
var commitQuote = new CommitQuoteService(options);
var creditCard = new CreditCardService();

var app = builder.Build();

app.MapGet("/", () => "Online quotes stand-in");

app.MapPost("/{**path}", async (HttpContext context) =>
{
    string body;
    using (var reader = new StreamReader(context.Request.Body))
    {
        body = await reader.ReadToEndAsync();
    }

    string answer;
    try
    {
        var call = Soap.Read(body);
        (object? result, Type type) = call.Operation switch
        {
            "LookupCustomer" => (customers.LookupCustomer(call.Text("AuthCode"), call.Text("Lookup")), typeof(CommitQuoteCustomer)),
            "SetTakenBy" => (commitQuote.SetTakenBy(call.Text("CallingApp")), typeof(ApplicationID)),
            "ProcessCalvobexQuote" or "ProcessQuote" => (commitQuote.ProcessQuote(call.Object<Quote>("Quote"), call.Text("ApplicationExe")), typeof(Quote)),
            "QuoteStatus" => (commitQuote.QuoteStatus(call.Text("QuoteNo"), call.Bool("HeaderOnly")), typeof(Quote)),
            "CancelQuote" => (commitQuote.CancelQuote(call.Text("QuoteNo"), call.Text("LoginName")), typeof(Quote)),
            "ConvertQuoteToOrder" => (commitQuote.ConvertQuoteToOrder(call), typeof(Order)),
            "getContact" => (commitQuote.GetContact(call.Text("LoginName")), typeof(Contact)),
            "getDefaultShipInfo" or "getShipInfo" => (commitQuote.GetShipInfo(call.Text("AccountNum")), typeof(ShipInfo)),
            "checkShipping" => (commitQuote.CheckShipping(call.Text("strCity"), call.Text("strState"), call.Text("strZip"), call.Text("accNumber")), typeof(string)),
            "checkBankCardInfo" => (commitQuote.CheckBankCardInfo(call.Text("CCType"), call.Text("CCNumber"), call.Text("CVV"),
                call.Text("BillingZip"), call.Text("NameOnCC"), call.Text("ExpDateMonth"), call.Text("ExpDateYear")), typeof(string)),
            "CreateProfile" or "Authorize" or "RevAuthorize" => (creditCard.Decline(), typeof(CCRequestInfo)),
            "RG69Q" => (creditCard.RG69Q(), typeof(bool)),
            "LoadPrevCC" => (creditCard.LoadPrevCC(), typeof(object)),
            _ => throw new NotSupportedException($"The operation {call.Operation} is not offered by this stand-in."),
        };
        answer = Soap.Response(call, result, type);
        context.Response.StatusCode = 200;
    }
    catch (Exception ex)
    {
        answer = Soap.Fault(ex.Message);
        context.Response.StatusCode = 500;
    }

    context.Response.ContentType = "text/xml; charset=utf-8";
    await context.Response.WriteAsync(answer);
});

app.Run();
