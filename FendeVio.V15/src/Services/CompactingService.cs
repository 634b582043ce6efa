/*
 * Compacts an Access database file in place with the Jet engine. The file is compacted to a
 * sibling "_Compacted.mdb" file, which is then opened and its vendor record read to show it is
 * usable. Only after that is the original deleted and replaced by the compacted copy. A missing
 * file shows a message and returns; compaction and check failures are logged and rethrown, leaving
 * the original as it was.
 */
using ADODB;
using JRO;
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FendeVio.Data.Services.MSAccess;

namespace FendeVio.Services
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("61B20296-28E7-4D80-8FBD-A567EA3B323C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class CompactingService : ICompactingService
    {
        private readonly ILog logger;
        private readonly IFileService fileService;

        public CompactingService(IFileService fileService)
        {
            logger = LogManager.GetLogger("CompactingService");
            this.fileService = fileService;
        }

        public void Compact(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (!fileService.Exists(filePath))
            {
                MessageBox.Show($"The file '{filePath}' does not exist. Failed to compact.", "File not found.");
                return;
            }
            
            // Size before compacting, compared with the new file's size for the message at the
            // end.
            var originalLength = new System.IO.FileInfo(filePath).Length;

            // For example "Shop.mdb" gives "Shop_Compacted.mdb" in the same folder.
            var destinationTmp = filePath.Replace(".mdb", string.Empty) + "_Compacted.mdb";
            const string sConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";

            try
            {
                JetEngine jetEngine = new JetEngine();
                // Engine Type=5 sets the format of the compacted file that is written.
                jetEngine.CompactDatabase($"{sConnection}{filePath}",
                    $"{sConnection}{destinationTmp};Jet OLEDB:Engine Type=5");
            }
            catch (Exception e)
            {
                logger.Error($"Failed to compact the file '{filePath}'", e);
                throw new Exception($"Failed to compact the file '{filePath}': {e.Message}", e);
            }

            // Make sure the newly compacted file is usable
            var connection = new Connection();
            connection.Open($"{sConnection}{destinationTmp};Jet OLEDB:Engine Type=5");
            try
            {
                var vendorService = new VendorService(new VendorConnectionProvider(connection));
                // Any failure reading the vendor record stops the method before the original file
                // is deleted.
                vendorService.FindFirst();
            }
            catch (Exception e)
            {
                logger.Error("Failed to get vendor info from the newly compacted DB. The original will not be overwritten.", e);
                throw new Exception("Failed to get vendor info from the newly compacted DB. The original will not be overwritten.", e);
            }
            finally
            {
                try
                {
                    // Errors from Close are ignored, so they can't replace the result of the
                    // check.
                    connection.Close();
                }
                catch { }
            }
            
            // Read before the move, while the compacted file still has its temporary name.
            var compactedLength = new System.IO.FileInfo(destinationTmp).Length;
            fileService.Delete(filePath);
            fileService.Move(destinationTmp, filePath);

            // Reported in decimal megabytes and rounded: 12,400,000 bytes down to 4,300,000 gives
            // 8.1, shown as 8MB. A file that grew shows a negative number.
            MessageBox.Show($"Success! The DB shrunk by {Math.Round((originalLength - compactedLength)/1_000_000.0)}MB", "Compacted Successfully");
        }
    }
}
