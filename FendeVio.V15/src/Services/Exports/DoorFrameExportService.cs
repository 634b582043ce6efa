/*
 * Exports one door frame system from the vendor database into a .wbpdf zip archive, and imports
 * such an archive into the current vendor. Export loads the frame with its components and zeroes
 * its ids. It cuts detail drawing paths down to paths relative to the Vendor Details folder, then
 * writes system.json (the frame, the parts it references and the vendor's finish list) together
 * with the drawing files. Import reads system.json and, inside one vendor transaction, inserts the
 * frame, any missing parts and the component parts, remapping part ids and finish price columns.
 * It then extracts .dwg and .dxf entries into the Vendor Details folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.Services.Exports
{
    /// <summary>
    /// Exposed to COM under a fixed GUID, with no generated class interface, so COM callers use
    /// IDoorFrameExportService as the default interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("151B1222-3F87-475C-8735-7C6BF8B691A9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IDoorFrameExportService))]
    public class DoorFrameExportService : IDoorFrameExportService
    {
        /// <summary>
        /// Serves both as the marker searched for inside stored absolute detail paths and as the
        /// folder segment combined with the vendor directory; the trailing backslash is part of the
        /// match.
        /// </summary>
        private const string VENDOR_DETAILS_DIRECTORY = @"Vendor Details\";
        private const int DONT_IMPORT = -1;
        protected readonly IDoorFrameService _doorFrameService;
        private readonly IFileService _fileService;
        private readonly IDoorFrameComponentPartService _framingComponentPartService;
        private readonly IPartService _partService;
        private readonly IVendorTransactionService _vendorTransactionService;
        private readonly IFinishService _finishService;
        /// <summary>
        /// Folder containing the vendor database file, resolved once in the constructor; both
        /// export and import build their paths from it.
        /// </summary>
        private readonly string _vendorDirectory;

        public DoorFrameExportService(
            IDoorFrameService doorFrameService,
            IFileService fileService,
            IDoorFrameComponentPartService doorFrameComponentPartService,
            IPartService partService,
            IVendorTransactionService vendorTransactionService,
            IFinishService finishService,
            IConnectionManager connectionManager)
        {
            this._doorFrameService = doorFrameService;
            this._fileService = fileService;
            this._framingComponentPartService = doorFrameComponentPartService;
            this._partService = partService;
            this._vendorTransactionService = vendorTransactionService;
            this._finishService = finishService;
            _vendorDirectory = Path.GetDirectoryName(connectionManager.GetVendorConnection().GetDatabaseFilePath());
        }

        /// <summary>
        /// Returns the chosen path, or null if the save dialog is cancelled. A non-positive id
        /// throws before any dialog is shown.
        /// </summary>
        public string ExportToFile(int systemId, string suggestedFilename)
        {
            if (systemId <= 0)
            {
                throw new ArgumentException(string.Format("Invalid System ID '{0}'.", systemId));
            }

            string filePath = _fileService
                .SaveFileDialog("FendeVio Door Frame System (.wbpdf)|*.wbpdf",
                                _fileService.CoerceValidFileName(suggestedFilename),
                                GetDefaultExportPath(_vendorDirectory));

            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            var detailEntries = new HashSet<string>();
            // A missing system throws after the dialog but before File.Create, so no archive file
            // is created in that case.
            DoorFrame system = _doorFrameService.FindOne(systemId, includeComponents: true);
            if (system == null)
            {
                throw new Exception(string.Format("System with ID '{0}' not found.", systemId));
            }

            // Mutates the loaded frame in place, so the serialized JSON carries zeroed ids and
            // relative detail paths, and detailEntries is filled with the drawing files to bundle.
            PrepareDoorFrameForExport(detailEntries, system, _vendorDirectory);

            var exportObj = new DoorFrameExport();
            exportObj.DoorFrame = system;
            exportObj.Parts = GetPartsUsedByDoorFrame(system);
            // The exporting vendor's full finish list travels with the parts so that import can
            // compare it against the target vendor and re-map price columns.
            exportObj.FinishList = _finishService.Find().ToList();

            // Any existing file at the chosen path is replaced by the new archive.
            using (var zip = new ZipArchive(File.Create(filePath), ZipArchiveMode.Create))
            {
                string jsonString = JsonConvert.SerializeObject(exportObj);
                Byte[] info = Encoding.UTF8.GetBytes(jsonString);
                AddDoorFramesEntry(zip, info);

                // Each drawing is stored under its relative path (possibly with subfolders), which
                // is the same path ExtractCadFiles later combines with the importing vendor's
                // details folder.
                CreateDetailEntries(_vendorDirectory, detailEntries, zip);
            }

            return filePath;
        }

        private static void CreateDetailEntries(string vendorDirectory, HashSet<string> detailEntries, ZipArchive zip)
        {
            foreach (string entryName in detailEntries)
            {
                string vendorPath = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, entryName);
                // Reads from disk at export time; entries only reach this set after
                // EnsureEntryIfDetailExists has seen the file exist.
                zip.CreateEntryFromFile(vendorPath, entryName);
            }
        }

        private DoorFrame PrepareDoorFrameForExport(HashSet<string> detailEntries, DoorFrame system, string vendorDirectory)
        {
            CleanupIds(system);
            MakeDetailFilePathsRelative(system);
            EnsureDetailsIncludedInDetailSet(system, vendorDirectory, detailEntries);

            return system;
        }

        private void AddDoorFramesEntry(ZipArchive zip, byte[] jsonBytes)
        {
            var entry = zip.CreateEntry("system.json");
            entry.LastWriteTime = DateTimeOffset.Now;
            using (var stream = entry.Open())
            {
                stream.Write(jsonBytes, 0, jsonBytes.Length);
            }
        }

        private List<Part> GetPartsUsedByDoorFrame(DoorFrame system)
        {
            // ToDictionary throws ArgumentException if two database parts share a PartID.
            var dbParts = _partService.FindAll().ToDictionary(p => p.PartID);

            HashSet<int> referencedPartIds = system.GetReferencedPartIds();
            var referencedParts = new List<Part>();
            // Referenced ids with no matching database part are skipped silently, so the export
            // can hold fewer parts than references.
            foreach (int partId in referencedPartIds)
            {
                if (dbParts.ContainsKey(partId))
                {
                    referencedParts.Add(dbParts[partId]);
                }
            }

            return referencedParts;
        }

        private static void CleanupIds(DoorFrame system)
        {
            // Clearing every id keeps the source database's keys out of the file; import inserts
            // the frame as a new row.
            system.OriginalId = 0;
            system.ElevationId = 0;
            system.JobId = 0;
            system.Id = 0;
        }

        private static string GetDefaultExportPath(string vendorDirectory)
        {
            // For example, a vendor database in D:\Vendors gives D:\Vendors\Exports\Systems as the
            // dialog's starting folder.
            return Path.Combine(vendorDirectory, "Exports", "Systems");
        }

        /// <summary>
        /// Identical paths on several sides, such as both jambs using one drawing, yield one entry
        /// because the set dedupes.
        /// </summary>
        private void EnsureDetailsIncludedInDetailSet(DoorFrame system, string vendorDirectory, HashSet<string> entryNames)
        {
            EnsureEntryIfDetailExists(vendorDirectory, system.ThresholdDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.LeftJambDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.RightJambDetailFilePath, entryNames);
            EnsureEntryIfDetailExists(vendorDirectory, system.HeadDetailFilePath, entryNames);
        }

        /// <summary>
        /// Called after MakeDetailFilePathsRelative, so filePath is usually already relative;
        /// having no marker, it is returned unchanged and used as the entry name.
        /// </summary>
        private void EnsureEntryIfDetailExists(string vendorDirectory, string filePath, HashSet<string> entryNames)
        {
            string entryName = GetDetailFileRelativePath(filePath);
            if (entryName == null)
            {
                return;
            }

            if (entryNames.Contains(entryName))
            {
                return;
            }

            string fullDetailPath = Path.Combine(vendorDirectory, VENDOR_DETAILS_DIRECTORY, entryName);
            // Only drawings that exist under the current vendor's details folder are bundled; a
            // missing file leaves the relative path in the JSON but adds no archive entry.
            if (DetailExists(fullDetailPath))
            {
                entryNames.Add(entryName);
            }
        }

        /// <summary>
        /// The database stores absolute paths for details, so they don't work across vendors.
        /// We'll store only the relative path on export, and combine it with the active vendor
        /// on import.
        /// </summary>
        private string GetDetailFileRelativePath(string filePath)
        {
            // Null, empty or whitespace paths become null, which is what
            // MakeDetailFilePathsRelative writes back into the frame.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            // WARNING: This will also match old FendeVio installation paths.
            int directoryStart = filePath.IndexOf(VENDOR_DETAILS_DIRECTORY);
            if (directoryStart == -1)
            {
                // else it's just a filename, so return the whole thing.
                return filePath;
            }

            // For example, "C:\Data\Vendor Details\Jambs\J1.dwg" becomes "Jambs\J1.dwg".
            return filePath.Substring(directoryStart + VENDOR_DETAILS_DIRECTORY.Length);
        }

        private bool DetailExists(string detailFilePath)
        {
            // Checks the marker first, then the file system.
            return !string.IsNullOrWhiteSpace(detailFilePath) &&
                detailFilePath.Contains(VENDOR_DETAILS_DIRECTORY) &&
                File.Exists(detailFilePath);
        }

        /// <summary>
        /// Returns 0 if the open dialog is cancelled, otherwise the id of the newly inserted frame.
        /// </summary>
        public int ImportFromFile()
        {
            string filePath = _fileService.OpenFileDialog("FendeVio Door Frame System (.wbpdf)|*.wbpdf");
            if (string.IsNullOrEmpty(filePath))
            {
                return 0;
            }
            int doorFrameId;
            using (var zip = ZipFile.OpenRead(filePath))
            {
                // The JSON must sit at the archive root under exactly this name.
                ZipArchiveEntry systemEntry = zip.Entries.FirstOrDefault(e => e.FullName == "system.json");
                if (systemEntry == null)
                {
                    throw new Exception("Invalid wbpf file. No system information found.");
                }
                DoorFrameExport dfExport = DeserializeFromStream<DoorFrameExport>(systemEntry.Open());
                // The database insert commits before drawings are extracted, so an extraction
                // failure leaves the imported frame in place.
                doorFrameId = ImportDoorFrameIntoDb(dfExport);

                ExtractCadFiles(zip);
            }
            return doorFrameId;
        }

        private void ExtractCadFiles(ZipArchive zip)
        {
            // The extension comparison is case-sensitive, so only lowercase .dwg and .dxf entries
            // are extracted; system.json is never written to disk.
            var cadZipEntries = zip.Entries.Where(e => Path.GetExtension(e.FullName) == ".dwg" ||
                Path.GetExtension(e.FullName) == ".dxf");
            // Full paths are normalized so the prefix test below compares like with like.
            string detailsDirectory = Path.GetFullPath(Path.Combine(_vendorDirectory, VENDOR_DETAILS_DIRECTORY));
            foreach (var entry in cadZipEntries)
            {
                string destinationPath = Path.GetFullPath(Path.Combine(detailsDirectory, entry.FullName));
                // An entry such as "..\x.dwg" resolves outside the details folder and is skipped.
                if (!destinationPath.StartsWith(detailsDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Creates any subfolders from the entry name, and replaces a same-named drawing
                // already in the vendor's folder.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                entry.ExtractToFile(destinationPath, overwrite: true);
            }
        }

        /// <summary>
        /// Runs in one vendor transaction and mutates importObj: ids are reset and PartId and
        /// SystemId values are rewritten to the target database's.
        /// </summary>
        public int ImportDoorFrameIntoDb(DoorFrameExport importObj)
        {
            _vendorTransactionService.BeginTransaction();
            try
            {
                var transferredParts = new Dictionary<int, Part>();
                DoorFrame doorFrame = importObj.DoorFrame;
                doorFrame.Id = 0;
                _doorFrameService.Insert(doorFrame);

                // When the export holds no parts, only the frame itself is inserted and no
                // component parts are written.
                List<Part> parts = importObj.Parts;
                if (parts.Count > 0)
                {
                    // Runs before any part is inserted, so new parts carry price columns matching
                    // the target vendor's finish indexes.
                    ArrangePartFinishPrices(importObj);

                    var databaseParts = new Dictionary<string, Part>();
                    foreach (Part existingDatabasePart in _partService.FindAll())
                    {
                        // Keyed by PartNumber; if the vendor has duplicate numbers, the first one
                        // found wins.
                        if (!databaseParts.ContainsKey(existingDatabasePart.PartNumber))
                        {
                            databaseParts.Add(existingDatabasePart.PartNumber, existingDatabasePart);
                        }
                    }

                    foreach (Part importedPart in parts)
                    {
                        if (databaseParts.ContainsKey(importedPart.PartNumber))
                        {
                            // An existing part with the same number is reused as-is; the imported
                            // part's prices are not applied to it.
                            transferredParts.Add(importedPart.PartID, databaseParts[importedPart.PartNumber]);
                        }
                        else
                        {
                            int idFromOtherVendor = importedPart.PartID;
                            importedPart.PartID = 0;
                            _partService.Insert(importedPart);

                            // Maps the source vendor's PartID to the Part object now in the target
                            // database; for inserted parts the PartID is read from this same
                            // object later, after Insert has run.
                            transferredParts.Add(idFromOtherVendor, importedPart);
                        }
                    }

                    foreach (ComponentPartList componentPartList in doorFrame.Components.Values)
                    {
                        foreach (ComponentPart componentPart in componentPartList)
                        {
                            // Uses doorFrame.Id as read after the frame's Insert call.
                            componentPart.SystemId = doorFrame.Id;
                            componentPart.Id = 0;
                            // Components whose part was not in the export have no mapping and are
                            // not inserted.
                            if (transferredParts.ContainsKey(componentPart.PartId))
                            {
                                Part part = transferredParts[componentPart.PartId];
                                componentPart.PartId = part.PartID;
                                _framingComponentPartService.Insert(componentPart);
                            }
                        }
                    }
                }

                _vendorTransactionService.CommitTransaction();

                return doorFrame.Id;
            }
            catch
            {
                // If anything goes wrong while inserting, we need to roll back so that we don't corrupt the vendor db.
                try
                {
                    _vendorTransactionService.RollbackTransaction();
                }
                catch
                {
                    // Ignore rollback failures and just return the original exception.
                }
                // A bare throw re-raises the original exception with its stack trace, even if
                // rollback also failed.
                throw;
            }
        }

        /// <summary>
        /// To make sure we don't import a part with a price column for a finish that
        /// our current vendor doesn't have, we need to potentially shift the stuff around a bit.
        /// </summary>
        /// <param name="importObj"></param>
        private void ArrangePartFinishPrices(DoorFrameExport importObj)
        {
            var finishesOfPartsToImport = importObj.FinishList;
            var finishesOfTargetVendor = _finishService.Find().ToList();

            if (FinishesAreTheSame(finishesOfPartsToImport, finishesOfTargetVendor))
            {
                // no shifting needed!
                return;
            }

            // find the finishes in the import object that do not appear in the other vendor file and drop their price columns.
            foreach (var part in importObj.Parts)
            {
                MapPartPricesToVendor(finishesOfPartsToImport, finishesOfTargetVendor, part);
            }
        }

        /// <summary>
        /// Compares only the imported finishes against the vendor's by Index and Name; extra vendor
        /// finishes don't matter. For example, import {0 Clear, 1 Bronze} against vendor {0 Clear,
        /// 1 Bronze, 2 Black} is the same, while a vendor with 1 Black is not.
        /// </summary>
        private bool FinishesAreTheSame(List<Finish> finishesOfPartsToImport, List<Finish> finishesOfTargetVendor)
        {
            for (int index = 0; index < finishesOfPartsToImport.Count; index++)
            {
                var finishFromImportedPart = finishesOfPartsToImport[index];
                var finishFromVendor = finishesOfTargetVendor.FirstOrDefault(f => f.Index == finishFromImportedPart.Index);
                if (finishFromVendor == null ||
                    finishFromImportedPart.Name != finishFromVendor.Name ||
                    finishFromImportedPart.Index != finishFromVendor.Index)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For example, a source price 12.50 for "clear anodized" at index 3, against a vendor
        /// finish "Clear Anodized" at index 0, becomes a PartFinish at index 0 named "Clear
        /// Anodized" priced 12.50. Prices for finishes the vendor lacks are dropped; with duplicate
        /// vendor names, the first match is used.
        /// </summary>
        private static void MapPartPricesToVendor(List<Finish> sourceFinishes, List<Finish> targetFinishes, Part part)
        {
            // clone the list so that we can modify the original
            var prices = part.Finishes;
            // prices keeps the old list for the loop while the part receives a fresh list to fill.
            part.Finishes = new List<PartFinish>();

            foreach (var sourceFinishPrice in prices)
            {
                var matchingFinishInVendor = targetFinishes.FirstOrDefault(f =>
                    f.Name.Equals(sourceFinishPrice.FinishName, StringComparison.InvariantCultureIgnoreCase));

                // if the finish of the part in the imported file exists in our current vendor, save it, else drop it.
                if (matchingFinishInVendor != null)
                {
                    part.Finishes.Add(new PartFinish
                    {
                        FinishName = matchingFinishInVendor.Name,
                        Index = matchingFinishInVendor.Index,
                        UnitPrice = sourceFinishPrice.UnitPrice
                    });
                }
            }
        }

        /// <summary>
        /// Paths without the marker stay unchanged, and blank paths become null.
        /// </summary>
        private void MakeDetailFilePathsRelative(DoorFrame system)
        {
            system.LeftJambDetailFilePath = GetDetailFileRelativePath(system.LeftJambDetailFilePath);
            system.RightJambDetailFilePath = GetDetailFileRelativePath(system.RightJambDetailFilePath);
            system.HeadDetailFilePath = GetDetailFileRelativePath(system.HeadDetailFilePath);
            system.ThresholdDetailFilePath = GetDetailFileRelativePath(system.ThresholdDetailFilePath);
        }

        private T DeserializeFromStream<T>(Stream stream)
        {
            var serializer = new JsonSerializer();
            // The using blocks dispose the reader and the stream passed in, which here is the zip
            // entry's stream.
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(reader);
            }
        }
    }
}
