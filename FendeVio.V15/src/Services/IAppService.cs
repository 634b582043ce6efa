/*
 * Application-wide state that services read and share. It holds the product and app version, the
 * master directory, three ADODB connections, the open catalog, the current user, job and
 * elevation, and the cut list generator. CatalogDownloadService reads AppVersion for its
 * User-Agent and query string.
 */
using ADODB;
using FendeVio.Entities;
using FendeVio.Services.Processing;

namespace FendeVio.Services
{
    public interface IAppService
    {
        string Product { get; set; }
        System.Version AppVersion { get; set; }
        string MasterDirectory { get; set; }
        Connection MasterConnection { get; set; }
        Connection HardwareConnection { get; set; }
        Connection CatalogConnection { get; set; }
        Catalog CurrentCatalog { get; set; }
        User User { get; }
        bool ACatalogIsOpen { get; }
        Job CurrentJob { get; set; }
        Elevation CurrentElevation { get; set; }
        ICutListGenerator CutListGenerator { get; set; }
        string GetAppDirectory();
    }
}
