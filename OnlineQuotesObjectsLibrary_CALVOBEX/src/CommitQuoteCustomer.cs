/*
 * A plain data record with one public field per customer attribute and a LastError status,
 * matching the fields of the web service's customer type. The constructor starts every string as
 * empty and LastError as OK, so no field is ever null on a new instance.
 */
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;



namespace OnlineQuotesObjectsLibrary_CALVOBEX
{
	public class CommitQuoteCustomer
	{

		public string Addr1;
		public string Addr2;
		public string City;
		public string Contact;
		public string Country;
		public string Cust;
		public string Name1;
		public string Name2;
		public string Phone;
		public string State;
		public string Zip;
		public string Zip4;
		public string ShipCode;
        public string AccType;
        public CommitQuoteCustomer.ReturnCode LastError;
        
        /// <summary>
        /// The member names and their order match the service-side ReturnCode enum, so by
        /// declaration order OK is 0 and UnauthorizedRequest is 4.
        /// </summary>
        public enum ReturnCode
		{
			OK ,
			MalformedRequest,
			NotFound,
			RetrievalError,
			UnauthorizedRequest
		}

		public CommitQuoteCustomer()
		{
            Addr1 = "";
            Addr2 = "";
            City = "";
            Contact = "";
            Country = "";
            Cust = "";
            Name1 = "";
            Name2 = "";
            Phone = "";
            State = "";
            Zip = "";
            Zip4 = "";
            ShipCode = "";
            AccType = "";
            LastError = CommitQuoteCustomer.ReturnCode.OK;
		}
	}
}
