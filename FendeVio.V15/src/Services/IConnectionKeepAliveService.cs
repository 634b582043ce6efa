/*
 * COM-visible contract that holds vendor and master ADODB connections, with Start and Stop methods
 * that return nothing.
 */
using System.Runtime.InteropServices;
using ADODB;

namespace FendeVio.Services
{
    [Guid("9E719047-C6C1-4DB1-9189-D7D5F4FBCFF6")]
    [ComVisible(true)]
    public interface IConnectionKeepAliveService
    {
        Connection VendorConnection { get; set; }
        Connection MasterConnection { get; set; }
        void Start();
        void Stop();
    }
}
