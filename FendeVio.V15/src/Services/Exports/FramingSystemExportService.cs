/*
 * Packs a framing system into a .wbpf zip archive and unpacks one back into the vendor database.
 * Export loads the system, clears its ids, rewrites its detail drawing paths relative to the
 * vendor's Vendor Details folder and collects the drawings found on disk. It then writes
 * system.json, which holds the system, the parts it references and the vendor's finish list, plus
 * one zip entry per drawing. Import reads system.json and inserts the system, its parts and its
 * component parts inside one vendor transaction. During import, parts are matched by part number
 * and finish prices are remapped by finish name; .dwg and .dxf entries are then extracted into the
 * details folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace FendeVio.Services.Exports
{
    using System.Linq;
    using System.Runtime.InteropServices;
    using Newtonsoft.Json;

    /// <summary>
    /// Handles exporting of custom framing systems.  Also imports framing system *.wbpf files for framing system import process.
    /// </summary>
    [GuidAttribute("20f88412-1991-4bdd-9ef6-2d1693aa85ea")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IFramingSystemExportService))]
    [ComVisible(true)]
    public class FramingSystemExportService : IFramingSystemExportService
    {
        /// <summary>
        /// The trailing backslash is part of the marker: it is searched for in stored paths and
        /// also combined into disk paths, so a path is split at the folder boundary.
        /// </summary>
        private const string VENDOR_DETAILS_DIRECTORY = "Vendor Details\\";

        private const int DONT_IMPORT = -1;
        protected readonly IFramingSystemService _framingSystemService;
        private readonly IFileService _fileService;
        private readonly IFramingComponentPartService _framingComponentPartService;
        private readonly IPartService _partService;
        private readonly IVendorTransactionService _vendorTransactionService;
        private readonly IFinishService _finishService;
        /// <summary>
        /// Folder holding the vendor database file; default exports go under its Exports\Framing
        /// Systems subfolder and drawings live under its Vendor Details subfolder.
        /// </summary>
        private readonly string _vendorDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="FramingSystemExportService"/> class.
        /// </summary>
        /// <param name="framingSystemService">An instance of the <see cref="IFramingSystemService"/>.</param>
        /// <param name="fileService">An instance of an IFileService used for imports and exporting of files.</param>
        /// <param name="framingComponentPartService">An instance of the <see cref="IFramingComponentPartService"/>.</param>
        /// <param name="partService">An instance of the <see cref="IPartService"/>.</param>
        /// <param name="vendorTransactionService">An instance of the <see cref="IVendorTransactionService"/>.</param>
        /// <param name="finishService">An instance of the <see cref="IFinishService"/>.</param>
        /// <param name="connectionManager">An instance of the <see cref="IConnectionManager"/>.</param>
        public FramingSystemExportService(
            IFramingSystemService framingSystemService,
            IFileService fileService,
            IFramingComponentPartService framingComponentPartService,
            IPartService partService,
            IVendorTransactionService vendorTransactionService,
            IFinishService finishService,
            IConnectionManager connectionManager)
        {
            _framingSystemService = framingSystemService;
            _fileService = fileService;
            _framingComponentPartService = framingComponentPartService;
            _partService = partService;
            _vendorTransactionService = vendorTransactionService;
            _finishService = finishService;

            _vendorDirectory = Path.GetDirectoryName(connectionManager.GetVendorConnection().GetDatabaseFilePath());
        }

        /// <summary>
        /// Starts process to exports a framing system to a *.wbpf file.
        /// </summary>
        /// <param name="frameId">The system to export.</param>
        /// <param name="suggestedFilename">A suggested file name.  Shown in the save file dialog.</param>
        public string ExportToFile(int frameId, string suggestedFilename)
        {
            // Ids of zero or less are rejected before any dialog is shown.
            if (frameId <= 0)
            {
                throw new ArgumentException($"Invalid Frame ID '{frameId}'.");
            }

            string exportFilename = _fileService.SaveFileDialog(
                "FendeVio Framing System (.wbpf)|*.wbpf",
                _fileService.CoerceValidFileName(suggestedFilename),
                GetDefaultExportPath(_vendorDirectory));

            // A null or empty name from the dialog is treated as no selection, and null is
            // returned without touching any file.
            if (string.IsNullOrEmpty(exportFilename))
            {
                return null;
            }

            // Relative drawing paths to pack, filled by PrepareFramingSystemForExport; as a set it
            // keeps a drawing shared by several members from being added twice.
            HashSet<string> detailEntries = new HashSet<string>();

            FramingSystem framingSys = _framingSystemService.FindOne(frameId, true);
            if (framingSys == null)
            {
                throw new Exception($"Framing System with ID '{frameId}' not found.");
            }


            // This mutates the loaded object, so the serialized system carries zeroed ids and
            // relative paths.
            PrepareFramingSystemForExport(detailEntries, framingSys, _vendorDirectory);

            var export = new FramingSystemExport();
            export.FramingSystem = framingSys;
            export.Parts = GetPartsUsedByFramingSystem(framingSys);
            // The vendor's whole finish list goes along so the import can tell whether part finish
            // prices need remapping.
            export.FinishList = _finishService.Find().ToList();

            // Without this, opening in ZipArchiveMode.Update would open the existing archive and
            // add to it rather than start a new one.
            if (File.Exists(exportFilename))
            {
                File.Delete(exportFilename);
            }

            using (var zip = ZipFile.Open(exportFilename, ZipArchiveMode.Update))
            {
                string fsJsonText = JsonConvert.SerializeObject(export, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });

                byte[] jsonBytes = Encoding.UTF8.GetBytes(fsJsonText);

                AddFramingSystemsEntry(zip, jsonBytes);

                // Each entry is named by its relative path, so ExtractCadFiles can rebuild the
                // same layout under another vendor's details folder.
                CreateDetailEntries(_vendorDirectory, detailEntries, zip);
            }

            return exportFilename;
        }

        private static void CreateDetailEntries(string vendorDirectory, HashSet<string> detailEntries, ZipArchive zip)
        {
            foreach (var framingSystemFilePath in detailEntries)
            {
                // Reads the drawing from this vendor's details folder, while the entry name keeps
                // only the relative part, e.g. Sub\a.dwg.
                var detailFilePath = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, framingSystemFilePath);
                zip.CreateEntryFromFile(detailFilePath, framingSystemFilePath);
            }
        }

        private FramingSystem PrepareFramingSystemForExport(HashSet<string> detailEntries, FramingSystem fs, string vendorDirectory)
        {
            // Ids are cleared first, then paths are made relative, then drawings are checked.
            // EnsureDetailsIncludedInDetailSet runs the relative-path step again on the shortened
            // values, which come back unchanged once they no longer hold the folder marker.
            CleanupIds(fs);

            MakeDetailFilePathsRelative(fs);

            EnsureDetailsIncludedInDetailSet(fs, vendorDirectory, detailEntries);

            return fs;
        }

        private void AddFramingSystemsEntry(ZipArchive zip, byte[] jsonBytes)
        {
            // ImportFromFile looks up this fixed entry name to find the system data.
            var entry = zip.CreateEntry("system.json");
            entry.LastWriteTime = DateTimeOffset.Now;

            using (var writer = entry.Open())
            {
                writer.Write(jsonBytes, 0, jsonBytes.Length);
            }
        }

        private List<Part> GetPartsUsedByFramingSystem(FramingSystem fs)
        {
            // ToDictionary throws if two parts share a PartID; referenced ids with no matching
            // part are skipped rather than failing the export.
            var partDictionary = _partService.FindAll().ToDictionary(p => p.PartID);

            var partIds = fs.GetReferencedPartIds();

            var list = new List<Part>();

            foreach (var partId in partIds)
            {
                if (partDictionary.ContainsKey(partId))
                {
                    list.Add(partDictionary[partId]);
                }
            }

            return list;
        }

        private static void CleanupIds(FramingSystem fs)
        {
            // Zeroes the source ids so the exported system carries no keys from the source
            // database.
            fs.OriginalFrameId = 0;
            fs.ElevationId = 0;
            fs.JobId = 0;
            fs.Id = 0;
        }

        private static string GetDefaultExportPath(string vendorDirectory)
        {
            var savePath = Path.Combine(vendorDirectory, "Exports", "Framing Systems");
            return savePath;
        }

        private void EnsureDetailsIncludedInDetailSet(FramingSystem fs, string vendorDirectory,
                HashSet<string> entryNames)
        {
            // Each member's drawing path is checked in turn; blank paths, paths already in the set
            // and files missing on disk add nothing.
            EnsureEntryIfDetailExists(vendorDirectory, fs.LeftWallJambDetailFilePath, entryNames);

            // right wall jamb
            EnsureEntryIfDetailExists(vendorDirectory, fs.RightWallJambDetailFilePath, entryNames);

            // horizontal
            EnsureEntryIfDetailExists(vendorDirectory, fs.HorizontalDetailFilePath, entryNames);

            // horizontal2
            EnsureEntryIfDetailExists(vendorDirectory, fs.Horizontal2DetailFilePath, entryNames);

            // head
            EnsureEntryIfDetailExists(vendorDirectory, fs.HeadDetailFilePath, entryNames);

            // sill
            EnsureEntryIfDetailExists(vendorDirectory, fs.SillDetailFilePath, entryNames);

            // vertical
            EnsureEntryIfDetailExists(vendorDirectory, fs.VerticalDetailFilePath, entryNames);

            // system
            EnsureEntryIfDetailExists(vendorDirectory, fs.SystemDetailFilePath, entryNames);

        }

        private void EnsureEntryIfDetailExists(string vendorDirectory, string filePath, HashSet<string> entryNames)
        {
            var relativePath = GetDetailFileRelativePath(filePath);

            if (relativePath == null)
            {
                // ignore blank paths
                return;
            }

            if (entryNames.Contains(relativePath))
            {
                // file already taken care of.
                return;
            }


            // If relativePath is rooted and lacks the marker, Path.Combine returns it alone, and
            // DetailExists then rejects it because the marker is missing.
            var detailPathOnDisk = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, relativePath);

            if (DetailExists(detailPathOnDisk))
            {
                entryNames.Add(relativePath);
            }
        }

        private string GetDetailFileRelativePath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                // ignore
                return null;
            }

            // Example: ...\Vendor Details\Sub\a.dwg gives Sub\a.dwg; only the first occurrence of
            // the marker is used.
            var vendorIndexOf = filePath.IndexOf(VENDOR_DETAILS_DIRECTORY);

            if (vendorIndexOf == -1)
            {
                // already in relative path format or is a default path.
                return filePath;
            }

            return filePath.Substring(vendorIndexOf + VENDOR_DETAILS_DIRECTORY.Length);
        }

        private bool DetailExists(string detailFilePath)
        {
            // A path counts only if it contains the Vendor Details marker and the file is present;
            // null or whitespace returns false.
            return (!string.IsNullOrWhiteSpace(detailFilePath) && detailFilePath.Contains(VENDOR_DETAILS_DIRECTORY))
                        && File.Exists(detailFilePath);
        }

        /// <summary>
        /// Starts process to import a framing system from a *.wbpf file.
        /// </summary>
        public int ImportFromFile()
        {
            string filename = _fileService.OpenFileDialog("FendeVio Framing System (.wbpf)|*.wbpf");

            // With no file chosen, 0 is returned in place of a frame id.
            if (string.IsNullOrEmpty(filename))
            {
                return 0;
            }

            int frameId;
            using (var zip = ZipFile.OpenRead(filename))
            {
                // This is an exact, case-sensitive match on the entry name written by
                // AddFramingSystemsEntry.
                var fsEntry = zip.Entries.FirstOrDefault(e => e.FullName == "system.json");

                if (fsEntry == null)
                {
                    throw new Exception("Invalid wbpf file. No system information found.");
                }

                FramingSystemExport export = DeserializeFromStream<FramingSystemExport>(fsEntry.Open());

                // The database import has committed before the drawing files are extracted.
                frameId = ImportFramingSystemIntoDb(export);

                ExtractCadFiles(zip);
            }

            return frameId;
        }

        private void ExtractCadFiles(ZipArchive zip)
        {
            // The full path is taken so that the prefix test below compares normalized paths.
            var detailsDirectory = Path.GetFullPath(Path.Combine(_vendorDirectory, VENDOR_DETAILS_DIRECTORY));

            // The extension comparison is exact, so only lower-case .dwg and .dxf entries are
            // extracted.
            foreach (var entry in zip.Entries.Where(e => Path.GetExtension(e.FullName) == ".dwg" || Path.GetExtension(e.FullName) == ".dxf"))
            {
                var destinationPath = Path.GetFullPath(Path.Combine(detailsDirectory, entry.FullName));
                // Entries whose names resolve outside the details folder, such as ones beginning
                // with ..\, are skipped; the rest overwrite any existing file.
                if (!destinationPath.StartsWith(detailsDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                entry.ExtractToFile(destinationPath, true);
            }
        }

        public int ImportFramingSystemIntoDb(FramingSystemExport importObj)
        {
            // Every insert below runs in one vendor transaction, which is committed only after all
            // component parts are written.
            _vendorTransactionService.BeginTransaction();
            try
            {
                // Maps each incoming part id to the vendor part that stands in for it: an existing
                // part with the same part number or the newly inserted copy.
                var IncomingToVendorPartIdLookup = new Dictionary<int, Part>();

                var framingSys = importObj.FramingSystem;
                // The id is cleared before Insert; the id read back later, for component SystemId
                // and for the return value, is whatever Insert leaves on this object.
                framingSys.Id = 0;

                // insert the framing system record
                _framingSystemService.Insert(framingSys);

                var partsUsedByFramingSystem = importObj.Parts;
                // Component parts are inserted only inside this branch, so an import with no parts
                // stores the framing system record alone.
                if (partsUsedByFramingSystem.Count > 0)
                {
                    // if imported parts doesn't have same finishes as vendor,
                    // migrate the import parts to have the same finishes as vendor
                    ArrangePartFinishPrices(importObj);

                    // Process the parts.  find matching by part number or create new
                    var vendorPartsWithTheSameNumber = new Dictionary<string, Part>();
                    foreach (var vendorPart in _partService.FindAll())
                    {
                        // When the vendor holds several parts with one part number, the first one
                        // returned by FindAll is the one matched.
                        if (!vendorPartsWithTheSameNumber.ContainsKey(vendorPart.PartNumber))
                        {
                            vendorPartsWithTheSameNumber.Add(vendorPart.PartNumber, vendorPart);
                        }
                    }

                    // check which parts are new and which are older
                    foreach (var part in partsUsedByFramingSystem)
                    {
                        if (vendorPartsWithTheSameNumber.ContainsKey(part.PartNumber))
                        {
                            Part existingVendorPart = vendorPartsWithTheSameNumber[part.PartNumber];
                            // Dictionary.Add throws on a repeated incoming PartID, which rolls the
                            // whole import back.
                            IncomingToVendorPartIdLookup.Add(part.PartID, existingVendorPart);
                            continue;
                        }

                        // The incoming id is kept before PartID is zeroed, so the lookup is keyed
                        // by the id that components refer to.
                        var importPartId = part.PartID;
                        part.PartID = 0;
                        _partService.Insert(part);
                        IncomingToVendorPartIdLookup.Add(importPartId, part);
                    }

                    // process the component parts
                    var cpLists = framingSys.Components;
                    foreach (var component in cpLists.Values)
                    {
                        foreach (var cp in component)
                        {
                            cp.SystemId = framingSys.Id;
                            cp.Id = 0;

                            // Components that point at a part missing from the lookup are dropped
                            // without error.
                            if (IncomingToVendorPartIdLookup.ContainsKey(cp.PartId))
                            {
                                var part = IncomingToVendorPartIdLookup[cp.PartId];
                                cp.PartId = part.PartID;
                                _framingComponentPartService.Insert(cp);
                            }

                        }
                    }
                }

                _vendorTransactionService.CommitTransaction();

                return framingSys.Id;
            }
            catch
            {
                // A failing rollback is swallowed so that the original exception is the one
                // rethrown.
                try
                {
                    _vendorTransactionService.RollbackTransaction();
                }
                catch
                {
                }
                throw;
            }
        }

        private void ArrangePartFinishPrices(FramingSystemExport importObj)
        {
            var finishesOfPartsToImport = importObj.FinishList;
            var finishesOfTargetVendor = _finishService.Find().ToList();

            // if finishes are the same, no need to process
            if (FinishesAreTheSame(finishesOfPartsToImport, finishesOfTargetVendor))
            {
                return;
            }

            // adjust all imported part prices to the vendor's format
            foreach (Part part in importObj.Parts)
            {
                MapPartPricesToVendor(
                    finishesOfPartsToImport,
                    finishesOfTargetVendor,
                    part);
            }
        }

        /// <summary>
        /// Returns true when each imported finish has a vendor finish with the same Index and Name;
        /// extra vendor finishes are ignored, and an empty import list counts as the same.
        /// </summary>
        private bool FinishesAreTheSame(List<Finish> finishesOfPartsToImport, List<Finish> finishesOfTargetVendor)
        {
            for (int i = 0; i < finishesOfPartsToImport.Count; i++)
            {
                var sourceFinish = finishesOfPartsToImport[i];
                var targetFinishAtThatPosition = finishesOfTargetVendor.FirstOrDefault(f => f.Index == sourceFinish.Index);

                if (targetFinishAtThatPosition == null || sourceFinish.Name != targetFinishAtThatPosition.Name || sourceFinish.Index != targetFinishAtThatPosition.Index)
                {
                    return false;
                }
            }
            return true;
        }

        private static void MapPartPricesToVendor(List<Finish> sourceFinishes, List<Finish> targetFinishes, Part part)
        {
            var priceListOfPartsToImport = part.Finishes;

            // clear all prices from the part and just add in the compatible finishes again
            part.Finishes = new List<PartFinish>();

            foreach (var sourceFinishPrice in priceListOfPartsToImport)
            {
                // Matches by name, ignoring case, then takes the vendor's name and Index with the
                // imported price; e.g. an imported Clear at index 2 priced 10 becomes the vendor's
                // CLEAR at index 5 priced 10.
                var targetFinish = targetFinishes.FirstOrDefault(f => f.Name.Equals(sourceFinishPrice.FinishName, StringComparison.InvariantCultureIgnoreCase));

                // skip a finish if a vendor that doesn't have that finish name
                if (targetFinish == null)
                {
                    continue;
                }

                part.Finishes.Add(new PartFinish
                {
                    FinishName = targetFinish.Name,
                    Index = targetFinish.Index,
                    UnitPrice = sourceFinishPrice.UnitPrice
                });
            }
        }

        /// <summary>
        /// Overwrites each stored path with its relative form, so blank paths become null.
        /// </summary>
        private void MakeDetailFilePathsRelative(FramingSystem fs)
        {
            fs.LeftWallJambDetailFilePath = GetDetailFileRelativePath(fs.LeftWallJambDetailFilePath);

            // right wall jamb
            fs.RightWallJambDetailFilePath = GetDetailFileRelativePath(fs.RightWallJambDetailFilePath);

            // horizontal2
            fs.Horizontal2DetailFilePath = GetDetailFileRelativePath(fs.Horizontal2DetailFilePath);

            // horizontal
            fs.HorizontalDetailFilePath = GetDetailFileRelativePath(fs.HorizontalDetailFilePath);

            // vertical
            fs.VerticalDetailFilePath = GetDetailFileRelativePath(fs.VerticalDetailFilePath);

            // sill
            fs.SillDetailFilePath = GetDetailFileRelativePath(fs.SillDetailFilePath);

            // head
            fs.HeadDetailFilePath = GetDetailFileRelativePath(fs.HeadDetailFilePath);

            // system
            fs.SystemDetailFilePath = GetDetailFileRelativePath(fs.SystemDetailFilePath);
        }

        /// <summary>
        /// Disposing the reader also closes the zip entry stream passed in.
        /// </summary>
        private T DeserializeFromStream<T>(Stream stream)
        {
            var serializer = new JsonSerializer();

            using (var sr = new StreamReader(stream))
            {
                using (var jsonTextReader = new JsonTextReader(sr))
                {
                    return serializer.Deserialize<T>(jsonTextReader);
                }
            }
        }
    }
}
