/*
 * Opens an ADO connection to the Jet (Access .mdb) database at the given path, wraps it in a
 * VendorConnectionProvider and registers that provider in the Ninject kernel under the given name.
 */
using ADODB;
using Ninject;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Services
{
    public class CatalogScopedKernelProvider
    {
        private readonly IKernel kernel;
        public CatalogScopedKernelProvider(IKernel kernel)
        {
            this.kernel = kernel;
        }

        public void CreateCatalogContextFromDbPath(string dbPath, string identifier)
        {
            var connection = new Connection();
            var connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + dbPath + ";" + "Persist Security Info=False";
            connection.Open(connectionString, "", "", -1);
            var vendorConnectionProvider = new VendorConnectionProvider(connection);
            // ToConstant makes every resolution under this name return this same provider and its
            // open connection. The connection is not closed here.
            kernel.Bind<IVendorConnectionProvider>().ToConstant(vendorConnectionProvider).Named(identifier);
        }
    }
}
