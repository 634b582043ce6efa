/*
 * Packages a door system, the parts it references and the vendor's finish list into a .wbpd zip
 * archive, and unpacks such an archive again. Export loads the door, zeroes its IDs, rewrites its
 * five detail file paths relative to the Vendor Details folder, writes everything to a system.json
 * entry, and copies each existing detail file into the archive under that same relative name.
 * Import reads system.json, inserts the door, its parts and its component parts inside one vendor
 * transaction, and then extracts the .dwg and .dxf entries back under Vendor Details. Every file
 * location is built from the directory of the vendor database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FendeVio.Entities;
using System.IO.Compression;
using FendeVio.Data.Services;
using FendeVio.Data.Services.MSAccess;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Services.Exports
{
    /// <summary>
    /// Exposed to COM with IDoorExportService as its default interface; ClassInterfaceType.None
    /// means no class interface is generated.
    /// </summary>
    [Guid("5D8A9ED4-2AC5-4D24-A528-6FC03C9F46A0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoorExportService))]
    [ComVisible(true)]
    public class DoorExportService : IDoorExportService
    {
        /// <summary>
        /// The trailing backslash matters: this string is both the marker searched for inside
        /// stored paths and a segment passed to Path.Combine.
        /// </summary>
        private const string VENDOR_DETAILS_DIRECTORY = "Vendor Details\\";
        private const int DONT_IMPORT = -1;
        protected readonly IDoorService _doorService;
        private readonly IFileService _fileService;
        private readonly IDoorComponentPartService _framingComponentPartService;
        private readonly IPartService _partService;
        private readonly IVendorTransactionService _vendorTransactionService;
        private readonly IFinishService _finishService;
        /// <summary>
        /// Directory that holds the vendor database file; the export default folder and the detail
        /// file root are both resolved from it.
        /// </summary>
        private readonly string _vendorDirectory;
        public DoorExportService(IDoorService doorService,
            IFileService fileService,
            IDoorComponentPartService doorComponentPartService,
            IPartService partService,
            IVendorTransactionService vendorTransactionService,
            IFinishService finishService,
            IConnectionManager connectionManager)
        {
            _doorService = doorService;
            _fileService = fileService;
            _framingComponentPartService = doorComponentPartService;
            _partService = partService;
            _vendorTransactionService = vendorTransactionService;
            _finishService = finishService;
            _vendorDirectory = Path.GetDirectoryName(connectionManager.GetVendorConnection().GetDatabaseFilePath());

        }

        /// <summary>
        /// Returns the chosen archive path, or null when the save dialog is cancelled. The ID check
        /// runs before any dialog is shown.
        /// </summary>
        public string ExportToFile(int systemId, string suggestedFilename)
        {
            if (systemId <= 0)
            {
                throw new ArgumentException($"Invalid System ID '{systemId}'.");
            }

            string ans = _fileService.SaveFileDialog("FendeVio System (.wbpd)|*.wbpd", _fileService.CoerceValidFileName(suggestedFilename), GetDefaultExportPath(_vendorDirectory));
            if (string.IsNullOrEmpty(ans))
            {
                return null;
            }

            HashSet<string> detailEntries = new HashSet<string>();

            // The loaded door is changed in place by PrepareDoorForExport, and those changes are
            // what get serialized.
            var system = _doorService.FindOne(systemId, true);

            if (system == null)
            {
                throw new Exception($"System with ID '{systemId}' not found.");
            }

            // Collects into detailEntries the relative names of the detail files that exist on
            // disk. The same names then appear both in the JSON path fields and as zip entry
            // names, so an import puts each file back where the paths point.
            PrepareDoorForExport(detailEntries, system, _vendorDirectory);

            var exportObject = new DoorExport();
            exportObject.Door = system;
            exportObject.Parts = GetPartsUsedByDoor(system);
            exportObject.FinishList = _finishService.Find().ToList();

            // The file is created fresh, replacing any existing archive at the chosen path.
            using (var zip = new ZipArchive(new FileStream(ans, FileMode.Create), ZipArchiveMode.Create))
            {
                string serializedJson = JsonConvert.SerializeObject(exportObject);
                var jsonBytes = Encoding.UTF8.GetBytes(serializedJson);
                AddDoorsEntry(zip, jsonBytes);
                // Detail entries are written after system.json and inside the same using block, so
                // the archive is complete when it is disposed.
                CreateDetailEntries(_vendorDirectory, detailEntries, zip);
            }
            return ans;
        }

        private static void CreateDetailEntries(string vendorDirectory, HashSet<string> detailEntries, ZipArchive zip)
        {
            foreach (var entry in detailEntries)
            {
                var fileToAdd = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, entry);
                // The entry name keeps any subfolders of the relative path. For example,
                // "Rails\a.dwg" is read from <vendor>\Vendor Details\Rails\a.dwg.
                zip.CreateEntryFromFile(fileToAdd, entry);
            }
        }

        /// <summary>
        /// The order matters: paths are made relative first, so the set is filled with relative
        /// names that can serve directly as zip entry names.
        /// </summary>
        private Door PrepareDoorForExport(HashSet<string> detailEntries, Door system, string vendorDirectory)
        {
            CleanupIds(system);
            MakeDetailFilePathsRelative(system);
            EnsureDetailsIncludedInDetailSet(system, vendorDirectory, detailEntries);
            return system;
        }

        private void AddDoorsEntry(ZipArchive zip, byte[] jsonBytes)
        {
            // The import looks up this exact entry name, so the two must stay in step.
            var systemEntry = zip.CreateEntry("system.json");
            systemEntry.LastWriteTime = DateTimeOffset.Now;
            using (var entryStream = systemEntry.Open())
            {
                entryStream.Write(jsonBytes, 0, jsonBytes.Length);
            }
        }

        private List<Part> GetPartsUsedByDoor(Door system)
        {
            // ToDictionary throws if two parts share a PartID. Referenced IDs with no matching
            // part are skipped, and the result follows the order of the referenced IDs.
            Dictionary<int, Part> partDictionary = _partService.FindAll().ToDictionary(p => p.PartID);
            var referencedParts = system.GetReferencedPartIds();
            var parts = new List<Part>();
            foreach (var id in referencedParts)
            {
                if (partDictionary.ContainsKey(id))
                {
                    parts.Add(partDictionary[id]);
                }
            }
            return parts;
        }

        /// <summary>
        /// Zeroing these IDs detaches the exported door from local jobs, elevations and records, so
        /// an import creates it as a new row.
        /// </summary>
        private static void CleanupIds(Door system)
        {
            system.OriginalDoorId = 0;
            system.ElevationId = 0;
            system.JobId = 0;
            system.Id = 0;
        }

        private static string GetDefaultExportPath(string vendorDirectory)
        {
            return Path.Combine(vendorDirectory, @"Exports", @"Systems");
        }

        // This entails going through all the detail fields, and ensuring the external file actually exists, then ensuring an entry exists for it.
        private void EnsureDetailsIncludedInDetailSet(Door system, string vendorDirectory, HashSet<string> entryNames)
        {
            EnsureEntryIfDetailExists(vendorDirectory, system.BottomRailDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.TopRailDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.StileDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.PairCenterDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.MidRailDetailFilePath, entryNames);
        }

        /// <summary>
        /// Adds a name only once, and only when the file exists under the Vendor Details folder. A
        /// null or blank path adds nothing.
        /// </summary>
        private void EnsureEntryIfDetailExists(string vendorDirectory, string filePath, HashSet<string> entryNames)
        {
            var zipFilePath = GetDetailFileRelativePath(filePath);
            if (zipFilePath == null)
            {
                return;
            }

            if (entryNames.Contains(zipFilePath))
            {
                return;
            }

            // The path is built with the Vendor Details segment, so the Contains check in
            // DetailExists passes here and the outcome rests on File.Exists.
            var fullFilePath = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, zipFilePath);
            if (DetailExists(fullFilePath))
            {
                entryNames.Add(zipFilePath);
            }
        }

        /// <summary>
        /// Returns the part after the first "Vendor Details\". For example, "C:\V\Vendor
        /// Details\Rails\a.dwg" gives "Rails\a.dwg". A path without the marker comes back
        /// unchanged, and a blank path gives null. Applying it again to a relative result leaves
        /// that result as it is.
        /// </summary>
        private string GetDetailFileRelativePath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            var separatorIndex = filePath.IndexOf(VENDOR_DETAILS_DIRECTORY);
            if (separatorIndex == -1)
            {
                return filePath;
            }

            return filePath.Substring(separatorIndex + VENDOR_DETAILS_DIRECTORY.Length);
        }

        private bool DetailExists(string detailFilePath)
        {
            return !String.IsNullOrWhiteSpace(detailFilePath)
                && detailFilePath.Contains(VENDOR_DETAILS_DIRECTORY)
                && File.Exists(detailFilePath);
        }

        /// <summary>
        /// Returns the new door ID, or 0 when the open dialog is cancelled.
        /// </summary>
        public int ImportFromFile()
        {
            string fileName = _fileService.OpenFileDialog("FendeVio Door System (.wbpd)|*.wbpd");
            if (string.IsNullOrEmpty(fileName))
            {
                return 0;
            }

            int id;
            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {

                ZipArchiveEntry systemFile = archive.Entries.FirstOrDefault(e => e.FullName == "system.json");
                if (systemFile == null)
                {
                    throw new Exception("Invalid wbpf file. No system information found.");
                }
                // The StreamReader inside DeserializeFromStream disposes the entry stream.
                DoorExport importObj = DeserializeFromStream<DoorExport>(systemFile.Open());
                id = ImportDoorIntoDb(importObj);

                // Runs only after the database import has committed. If that import throws, no
                // detail files are extracted.
                ExtractCadFiles(archive);

            }
            return id;
        }

        private void ExtractCadFiles(ZipArchive zip)
        {
            // The extension match is case-sensitive, so entries ending in ".DWG" are not
            // extracted.
            var detailEntries = zip.Entries.Where(e => Path.GetExtension(e.FullName) == ".dwg" || Path.GetExtension(e.FullName) == ".dxf");
            var detailsRoot = Path.GetFullPath(Path.Combine(_vendorDirectory, VENDOR_DETAILS_DIRECTORY));
            foreach (var dfile in detailEntries)
            {
                // Resolving the full path collapses any ".." segments. The prefix test then skips
                // entries whose name would land outside the Vendor Details root. Because the root
                // ends with a separator, a sibling folder that shares the prefix does not match.
                var targetPath = Path.GetFullPath(Path.Combine(detailsRoot, dfile.FullName));
                if (!targetPath.StartsWith(detailsRoot, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Creates any subfolders that the entry name implies. Existing files are
                // overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                dfile.ExtractToFile(targetPath, true);
            }
        }

        /// <summary>
        /// All inserts run inside one vendor transaction. If any step throws, the transaction is
        /// rolled back and the original exception is rethrown.
        /// </summary>
        public int ImportDoorIntoDb(DoorExport importObj)
        {
            _vendorTransactionService.BeginTransaction();
            try
            {
                var partIdMap = new Dictionary<int, Part>();
                var system = importObj.Door;
                //clear IDs
                system.Id = 0;

                // The door's Id is read after this Insert and used as SystemId on each component
                // part.
                _doorService.Insert(system);

                var parts = importObj.Parts;
                // Component parts are inserted only inside this branch, so an archive that lists
                // no parts adds no component part rows.
                if (parts.Count > 0)
                {
                    // Finishes are remapped before the parts are inserted, so new parts are stored
                    // with the target vendor's finish names and indexes.
                    ArrangePartFinishPrices(importObj);

                    // Local parts are keyed by PartNumber, and the first local part with a given
                    // number wins.
                    var existingParts = new Dictionary<string, Part>();
                    foreach (var part in _partService.FindAll())
                    {
                        if (!existingParts.ContainsKey(part.PartNumber))
                        {
                            existingParts.Add(part.PartNumber, part);
                        }
                    }

                    foreach (var part in parts)
                    {
                        // A part whose number already exists maps to the local part, and the
                        // imported copy is not written. For example, imported ID 7 "A-100" maps to
                        // local ID 42, so its components get PartId 42. Two imported parts with
                        // the same PartID make Add throw, which rolls everything back.
                        if (existingParts.ContainsKey(part.PartNumber))
                        {
                            partIdMap.Add(part.PartID, existingParts[part.PartNumber]);
                        }
                        else
                        {
                            var origId = part.PartID;
                            part.PartID = 0;
                            _partService.Insert(part);
                            // The map holds the part object, so components receive whatever PartID
                            // the part holds after Insert.
                            partIdMap.Add(origId, part);
                        }
                    }

                    foreach (var chepartList in system.Components.Values)
                    {
                        foreach (var cheparts in chepartList)
                        {
                            cheparts.SystemId = system.Id;
                            cheparts.Id = 0;
                            // Components that reference a part missing from the imported list are
                            // not inserted.
                            if (partIdMap.ContainsKey(cheparts.PartId))
                            {
                                var partMatch = partIdMap[cheparts.PartId];
                                cheparts.PartId = partMatch.PartID;
                                _framingComponentPartService.Insert(cheparts);
                            }
                        }
                    }
                }

                _vendorTransactionService.CommitTransaction();
                return system.Id;
            }
            catch
            {
                // Errors raised during rollback are swallowed, so the bare throw below rethrows
                // the original failure.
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

        private void ArrangePartFinishPrices(DoorExport importObj)
        {
            var finishesOfPartsToImport = importObj.FinishList;
            var finishesOfTargetVendor = _finishService.Find().ToList();
            // If all finishes are the same.
            if (FinishesAreTheSame(finishesOfPartsToImport, finishesOfTargetVendor))
            {
                return;
            }

            // Else - doing a match-up.
            foreach (var part in importObj.Parts)
            {
                // Munging the part finishes.
                MapPartPricesToVendor(finishesOfPartsToImport, finishesOfTargetVendor, part);
            }
        }

        /// <summary>
        /// Returns true when every imported finish has a target finish with the same Index and
        /// Name. Extra target finishes are ignored, and an empty imported list counts as the same.
        /// </summary>
        private bool FinishesAreTheSame(List<Finish> finishesOfPartsToImport, List<Finish> finishesOfTargetVendor)
        {
            // For now: implement a simple check - any finish that has the same name and index is considered the same.
            for (var i = 0; i < finishesOfPartsToImport.Count; ++i)
            {
                var sourceFin = finishesOfPartsToImport[i];
                var destFin = finishesOfTargetVendor.FirstOrDefault(f => f.Index == sourceFin.Index);
                if (destFin == null || sourceFin.Name != destFin.Name || sourceFin.Index != destFin.Index)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the part's finish list by matching names case-insensitively. A match takes the
        /// target's Name and Index and keeps the imported price. For example, "Bronze" at index 2
        /// priced 5.0 becomes "BRONZE" at index 4 priced 5.0. Finishes with no matching name are
        /// dropped.
        /// </summary>
        private static void MapPartPricesToVendor(List<Finish> sourceFinishes, List<Finish> targetFinishes, Part part)
        {
            var originalParts = part.Finishes;
            part.Finishes = new List<PartFinish>();
            foreach (var sourceFinishPrice in originalParts)
            {
                var match = targetFinishes.FirstOrDefault(f => f.Name.Equals(sourceFinishPrice.FinishName, StringComparison.InvariantCultureIgnoreCase));
                if (match != null)
                {
                    part.Finishes.Add(new PartFinish
                    {
                        FinishName = match.Name,
                        Index = match.Index,
                        UnitPrice = sourceFinishPrice.UnitPrice
                    });
                }
            }
        }

        /// <summary>
        /// Covers the same five detail fields that EnsureDetailsIncludedInDetailSet reads.
        /// </summary>
        private void MakeDetailFilePathsRelative(Door system)
        {
            system.BottomRailDetailFilePath = GetDetailFileRelativePath(system.BottomRailDetailFilePath);
            system.TopRailDetailFilePath = GetDetailFileRelativePath(system.TopRailDetailFilePath);
            system.StileDetailFilePath = GetDetailFileRelativePath(system.StileDetailFilePath);
            system.PairCenterDetailFilePath = GetDetailFileRelativePath(system.PairCenterDetailFilePath);
            system.MidRailDetailFilePath = GetDetailFileRelativePath(system.MidRailDetailFilePath);
        }

        private T DeserializeFromStream<T>(Stream stream)
        {
            var serializer = new JsonSerializer();

            using (var sr = new StreamReader(stream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(jsonTextReader);
            }
        }
    }
}
