// Stand-in for the supplier's creditcard web service. Card payment is billing: this stand-in takes
// no payment, so every profile, authorisation and reversal is declined, no authorisation record is
// written and no stored card is offered.
namespace OnlineQuotesService;

public sealed class CreditCardService
{
    public const string DeclinedCode = "481";
    public const string DeclinedText = "The card was declined: this test service takes no card payments.";

    public CCRequestInfo Decline() => new()
    {
        m_ErrorCode = DeclinedCode, m_ErrorCodeDesc = DeclinedText,
        m_RequestID = "", m_RequestToken = "", m_ProfileID = "", m_AuthCode = "",
    };

    public bool RG69Q() => false;

    /// <summary>No stored card: the clients then ask for a new one.</summary>
    public object? LoadPrevCC() => null;
}
