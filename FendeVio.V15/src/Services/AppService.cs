/*
 * Holds application-wide state shared through IAppService: product name and version, the master,
 * hardware and catalog connections, the user, the current catalog, job and elevation, and the cut
 * list generator.
 */
using System;
using System.IO;
using System.Reflection;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5CA667FB-1D43-45AB-8EAA-07ECB8964922")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class AppService : IAppService
    {
        public string Product { get; set; }
        public Version AppVersion { get; set; }
        public string MasterDirectory { get; set; }
        public ADODB.Connection MasterConnection { get; set; }
        public ADODB.Connection HardwareConnection { get; set; }
        public ADODB.Connection CatalogConnection { get; set; }
        /// <summary>
        /// True whenever a catalog connection object is assigned; the connection's open or closed
        /// state is not checked.
        /// </summary>
        public bool ACatalogIsOpen => CatalogConnection != null;
        public User User { get; set; }
        public Catalog CurrentCatalog { get; set; } 
        public Job CurrentJob { get; set; }
        public Elevation CurrentElevation { get; set; }
        public Processing.ICutListGenerator CutListGenerator { get; set; }

        public string GetAppDirectory()
        {
            // Folder of the assembly holding this class, which can differ from the process's
            // working directory.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
