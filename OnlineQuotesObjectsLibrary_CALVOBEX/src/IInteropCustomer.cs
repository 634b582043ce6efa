/*
 * The interop surface of Customer: read-only address and status fields, the two Initialize
 * overloads and LookupCustomer. Because Customer uses ClassInterfaceType.None, COM callers reach
 * it only through interfaces like this one. An Initialize overload must return cOK before
 * LookupCustomer does any work.
 */
using System.Security.Policy;
using System.Security.Permissions;

namespace OnlineQuotesObjectsLibrary_CALVOBEX
{
    public interface IInteropCustomer
    {
        string Address1 { get; }
        string Address2 { get; }
        string City { get; }
        string CompanyName { get; }
        string CompanyName2 { get; }
        string ContactName { get; }
        string CustomerNumber { get; }
        Customer.ReturnCode Error { get; }
        string PhoneNumber { get; }
        string PostalCode { get; }
        string State { get; }

        Customer.ReturnCode Initialize(string AccountNumber);


        Customer.ReturnCode Initialize(string AccountNumber, int SiteID);

        Customer.ReturnCode LookupCustomer(string Lookup);
        
    }
}
