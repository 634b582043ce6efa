// Stand-in for the supplier's online-quote web services: the messages as the clients of OnlineQuotesObjectsLibrary_CALVOBEX/OnlineQuotes_CALVOBEX
// declare them (element names, order and XML namespaces of their serializable classes).
using System.Xml.Serialization;

namespace OnlineQuotesService;

public static class Ns
{
    public const string Dravinor = "http://dravinor.com/";      // CustomerRetriever and CommitQuote bindings
    public const string Quotes = "http://quotes.example/";      // the CommitQuote message classes
    public const string Tempuri = "http://tempuri.org/";        // the creditcard binding and classes
}

public enum CustomerReturnCode { OK, MalformedRequest, NotFound, RetrievalError, UnauthorizedRequest }

public enum LineReturnCode { liOK, liInvalidQuantity, liAddNoteFailure, liClearNoteFailure }

public enum ApplicationID { NotListed, SOL, AGSFOL, ARSOL, Q2O, SSOL }

[XmlType(Namespace = Ns.Dravinor)]
public class CommitQuoteCustomer
{
    public string? Addr1 { get; set; }
    public string? Addr2 { get; set; }
    public string? City { get; set; }
    public string? Contact { get; set; }
    public string? Country { get; set; }
    public string? Cust { get; set; }
    public string? Name1 { get; set; }
    public string? Name2 { get; set; }
    public string? Phone { get; set; }
    public string? State { get; set; }
    public string? Zip { get; set; }
    public string? Zip4 { get; set; }
    public string? ShipCode { get; set; }
    public string? AccType { get; set; }
    public CustomerReturnCode LastError { get; set; }
}

[XmlType(Namespace = Ns.Quotes)]
public class ShipInfo
{
    public string? Name1 { get; set; }
    public string? Contact { get; set; }
    public string? EmailAddress { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Zip { get; set; }
    public string? ShipVia { get; set; }
    public string? AccType { get; set; }
    public string? Country { get; set; }
    public string? Branch { get; set; }
    public string? Currency { get; set; }
}

[XmlType(Namespace = Ns.Quotes)]
public class Contact
{
    public string? ContactName { get; set; }
    public string? EmailAddress { get; set; }
}

[XmlType(Namespace = Ns.Quotes)]
public class Order
{
    public string? OrderNo { get; set; }
    public DateTime Expiration { get; set; }
    public string? ErrorDescription { get; set; }
    public bool IsInReview { get; set; }
}

[XmlType(Namespace = Ns.Quotes)]
public class LineItem
{
    public int AppLineNumber { get; set; }
    public int Quantity { get; set; }
    public string? Description { get; set; }
    public string? el_id { get; set; }
    public string? Product { get; set; }
    public string? UM { get; set; }
    public bool IsCustom { get; set; }
    public LineReturnCode LastError { get; set; }
    public string[]? Notes { get; set; }
    public double Price { get; set; }
    public double Total { get; set; }
    public bool HasCalculatedPrice { get; set; }
    public decimal ExtPrice { get; set; }
}

[XmlType(Namespace = Ns.Quotes)]
public class Quote
{
    public int SiteID { get; set; }
    public string? AccountNumber { get; set; }
    public bool IsInternalAccount { get; set; }
    public string? EnteredBy { get; set; }
    public DateTime Expiration { get; set; }
    public string? QuoteNumber { get; set; }
    public string? QuoteDate { get; set; }
    public string[]? Notes { get; set; }
    public bool HasCustomItems { get; set; }
    public LineItem[]? LineItems { get; set; }
    public string? LastErrorDescription { get; set; }
    public string? EmailAddress { get; set; }
    public string? ContactName { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Zip { get; set; }
    public string? PONumber { get; set; }
    public string? ShipCode { get; set; }
    public string? ShipMsg { get; set; }
    public string? LoginName { get; set; }
    public string? Application { get; set; }
    public string? CRLSMNum { get; set; }
    public string? TakenBy { get; set; }
    public string? JobName { get; set; }
    public string? Status { get; set; }
    public string? AccType { get; set; }
    public string? Phone { get; set; }
    public string? Payment { get; set; }
    public string? BillName { get; set; }
    public string? BillAddress1 { get; set; }
    public string? BillAddress2 { get; set; }
    public string? BillCity { get; set; }
    public string? BillState { get; set; }
    public string? BillZip { get; set; }
    public string? ShpBranch { get; set; }
    public string? ShpComments1 { get; set; }
    public string? ShpComments2 { get; set; }
    public string? ShpName { get; set; }
    public decimal SalesAmount { get; set; }
    public string? Hide { get; set; }
}

[XmlType(Namespace = Ns.Tempuri)]
public class CCRequestInfo
{
    public string? m_ErrorCode { get; set; }
    public string? m_ErrorCodeDesc { get; set; }
    public string? m_RequestID { get; set; }
    public string? m_RequestToken { get; set; }
    public string? m_ProfileID { get; set; }
    public string? m_AuthCode { get; set; }
}
