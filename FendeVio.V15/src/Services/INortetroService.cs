/*
 * Single COM operation, CreateAll, that takes an elevation, a part dictionary and vendor settings.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("5bc28940-76a9-409d-a8fd-c7e2cdc48e6b")]
    [ComVisible(true)]
    public interface INortetroService
    {
        void CreateAll(Elevation elevation, PartDictionary dictionary, VendorSettings vendorSettings);
    }
}
