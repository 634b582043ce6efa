/*
 * Gathers CAD detail headers for a job's vendor, matches each requested key to a header by
 * resource name and downloads the matches concurrently as CadFile objects. The vendor's own
 * headers load only when a "team:" key is present, and predefined headers come from the parent
 * vendor. Keys are rewritten to parent-vendor paths before lookup, and each download is buffered
 * in memory before being wrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.UI.Main;

public static class CadDetailsServiceExtensions
{
    public static async Task<CadFile[]> GetAllCadDetailsAsCadFileInstances(this ICadDetailsService service, Job job, HashSet<string> cadKeys)
    {
        if (job.Vendor == null)
        {
            throw new NullReferenceException("Job.Vendor");
        }

        List<CadDetailHeader> itemsByVendor;
        // The vendor's own headers are fetched only when at least one key starts with "team:";
        // otherwise the list starts empty.
        if (cadKeys.Any(s => s.StartsWith("team:")))
        {
            itemsByVendor = await service.GetByVendorIdAsync(job.Vendor!.Id);
        }
        else
        {
            itemsByVendor = new List<CadDetailHeader>();
        }

        // Predefined details come from the parent vendor and are fetched when any key is not a
        // "team:" key, which includes every "calvobex:" key.
        if (job.Vendor.ParentId != null && cadKeys.Any(k => k.StartsWith("calvobex:") || !k.StartsWith("team:")))
        {
            List<CadDetailHeader> predefinedByVendor = await service.GetPredefinedByVendorIdAsync(job.Vendor.ParentId!);
            itemsByVendor.AddRange(predefinedByVendor);
        }

        // Build a lookup of FendeVioResourceName to CadDetailHeader
        Dictionary<FendeVioResourceName, CadDetailHeader> resourceNameMap = itemsByVendor.ToDictionary(c => c.FileName);

        List<Task<CadFile>> downloadTasks = new List<Task<CadFile>>();
        foreach (string cadKey in cadKeys)
        {
            string parentId = cadKey;
            // Example 
            // team:ASS!001/e/bw/TP_DOOR_1_0.140_BS.DXF
            // ASS!001/calvobex:01-00001/calvobex:01-00001/obsoleted_TP_DOOR_1_0.140_BS.DXF
            // calvobex:01-00001/calvobex:01-00001/obsoleted_TP_DOOR_1_0.140_BS.DXF

            // Replace the first part with the ParentId from vendor. In this case 'calvobex:01-00001' in place of 'ASS!001'
            if (job.Vendor.ShortName != null && job.Vendor.ParentId != null)
            {
                if (cadKey.StartsWith(job.Vendor.ShortName) || cadKey.StartsWith("/"))
                {
                    // Both separators split the key and the join uses "/", so backslashes become
                    // slashes; for example "/x\y.DXF" splits to ["", "x", "y.DXF"] and becomes
                    // "P/x/y.DXF" when ParentId is "P".
                    string[] items = cadKey.Split(['/', '\\']);
                    items[0] = job.Vendor.ParentId;
                    parentId = string.Join("/", items);
                }
            }

            // A key that fails to parse or has no matching header is skipped silently, so the
            // result can hold fewer files than there are keys.
            if (FendeVioResourceName.TryParse(parentId, out FendeVioResourceName name) && resourceNameMap.TryGetValue(name, out CadDetailHeader? header))
            {
                downloadTasks.Add(DownloadAsCadFileInstance(service, header));
            }
        }

        // All downloads run at once; if any one faults, the await rethrows and no array is
        // returned.
        var files = await Task.WhenAll(downloadTasks);
        return files;
    }
    private static async Task<CadFile> DownloadAsCadFileInstance(ICadDetailsService service, CadDetailHeader header)
    {
        // The whole file is copied into memory before the CadFile is built from its bytes.
        MemoryStream ms = await (await service.DownloadFileAsync(header.Id).ConfigureAwait(false)).ToEyeshotCompatibleStream().ConfigureAwait(false);
        // UploadedAt is passed for both of the last two arguments.
        CadFile cadFile = new CadFile(header.Id, header.VendorId, header.DatasetId, header.FileName.ToString(), header.Type, ms.ToArray(), null, header.UploadedBy, (int)header.Size, header.UploadedAt, header.UploadedAt);
        return cadFile;
    }
}
