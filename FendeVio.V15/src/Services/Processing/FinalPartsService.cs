/*
 * Builds a job's final parts list from three sources and then rolls it up into totals.
 * CreateFinalPartsList first refreshes the part-number format and loads finishes into a name-keyed
 * dictionary held in a field. It then appends, in order, the system-generated misc parts, the
 * optimizer stock cuts with their inventory deductions, and the manual adjustments. Each entry
 * copies catalog data from the job's part dictionary and gets its number from GetFullPartNumber.
 * RefreshFinalPartsSumItems then groups the entries by part number, stock length and finish into
 * FinalPartsSumItem totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;

namespace FendeVio.Services.Processing
{
    [ComVisible(true), Guid("4a17889c-0d6c-48c0-9cfb-8d2d1fd9a1ec"), ClassInterface(ClassInterfaceType.None)]
    public class FinalPartsService : IFinalPartsService
    {
        private readonly IPartService partService;
        private readonly IJobPartService jobPartService;
        private readonly IMiscJobPartService miscJobPartService;
        private readonly IFinishService finishService;
        private readonly IAppService appService;
        /// <summary>
        /// These three fields are rebuilt by each CreateFinalPartsList call and are read by the Add
        /// helpers and GetFullPartNumber, so they are only valid after that call.
        /// </summary>
        private string stockLengthFormat;
        private string fullPartNumberFormat;
        private Dictionary<string, Finish> finishes;

        public FinalPartsService(IPartService partService, IJobPartService jobPartService,
            IMiscJobPartService miscJobPartService, IFinishService finishService, IAppService appService)
        {
            this.partService = partService;
            this.jobPartService = jobPartService;
            this.miscJobPartService = miscJobPartService;
            this.finishService = finishService;
            this.appService = appService;
        }

        public MiscPartList CreateFinalPartsList(Job job, StockListItems optimizedStocks,
            MiscPartList generatedMiscParts,
            MiscPartList addedMiscParts)
        {
            // Must run before any GetFullPartNumber call, since it sets the format strings that
            // call reads.
            UpdatePartNumberFormat();

            MiscPartList miscParts = new MiscPartList();
            PartDictionary partsById = job.Parts;

            // The job's own finishes take priority; the service's full list is used only when the
            // job has none. ToDictionary throws on duplicate finish names, and First() throws if
            // there are no finishes at all.
            var finishes = job.Finishes.Count > 0 ? job.Finishes : finishService.Find();
            this.finishes = finishes.ToDictionary(f => f.Name);
            var jobFinish = this.finishes.ContainsKey(job.DefaultFinish)
                ? this.finishes[job.DefaultFinish]
                : finishes.First();

            // The dictionary must be assigned before these calls, because the helpers read the
            // field rather than the local.
            AddGeneratedMiscParts(job, generatedMiscParts, miscParts, partsById, jobFinish);
            AddOptimizedStocks(job, optimizedStocks, miscParts, partsById, jobFinish);
            AddManualAdjustments(job, addedMiscParts, miscParts, partsById);

            return miscParts;
        }

        private void AddManualAdjustments(Job job, MiscPartList addedMiscParts, MiscPartList miscPartList,
            PartDictionary partsById)
        {
            foreach (MiscPart item in addedMiscParts)
            {
                // Items with HardwareCat 1 pass through unchanged; every other item is rebuilt
                // from catalog data.
                if (item.HardwareCat == 1)
                {
                    AddHardwarePartAdjustment(job, miscPartList, item);
                }
                else
                {
                    AddVendorPartAdjustment(job, miscPartList, partsById, item);
                }
            }
        }

        private void AddHardwarePartAdjustment(Job job, MiscPartList miscPartList, MiscPart item)
        {
            // This changes the caller's object in place, and that same instance is what goes into
            // the list.
            item.AddedBy = "Manual Hardware Add";
            miscPartList.Add(item);
        }


        private void AddVendorPartAdjustment(Job job, MiscPartList miscPartList, PartDictionary partsById, MiscPart item)
        {
            // A part that is not yet loaded is given one chance to be fetched and attached to the
            // job; if that fails, the item is dropped.
            if (!partsById.ContainsKey(item.PartId) && !FixMissingJobPartInfo(partsById, item))
                return;

            // The item's own finish is used if it has one, otherwise the job default; an unknown
            // name leaves jobFinish null, giving price 0 and finish "None".
            finishes.TryGetValue(item.FinishName ?? job.DefaultFinish, out var jobFinish);

            var part = partsById[item.PartId];
            MiscPart miscPart = new MiscPart
            {
                Id = item.Id,
                JobId = job.Id,
                PartId = item.PartId,
                Quantity = item.Quantity,
                PackageQuantity = part.PackageQuantity > 0 ? part.PackageQuantity : 1,
                UnitPrice = jobFinish != null ? part.GetPriceOrDefault(jobFinish.Index) : 0,
                StockLength = part.StockLength,
                AddedBy = "Manual Adjustment",
                Save = true,
                PartNumber = GetFullPartNumber(part, jobFinish, part.StockLength),
                PartType = part.PartType,
                Multiplier = part.Multiplier,
                Description = part.Description,
                Weight = part.Weight,
                Supplier = part.Supplier,
                FinishName = jobFinish?.Name ?? "None",
                Note = item.Note,
            };
            miscPartList.Add(miscPart);
        }

        /// <summary>
        /// Repairs a manual item whose part is not in the job's dictionary. Returns true only when
        /// the catalog part found by part number has the same id. A blank or unknown part number
        /// also deletes the stored misc record; an id mismatch returns false without deleting.
        /// </summary>
        private bool FixMissingJobPartInfo(PartDictionary partsById, MiscPart item)
        {
            if (item.JobId <= 0)
                throw new System.ArgumentException("item does not have a valid JobId.", nameof(item));


            if (string.IsNullOrWhiteSpace(item.PartNumber))
            {
                miscJobPartService.Delete(item.Id);
                return false;
            }

            var part = partService.FindByPartNumber(item.PartNumber).FirstOrDefault();
            if (part == null)
            {
                miscJobPartService.Delete(item.Id);
                return false;
            }

            if (item.PartId != part.PartID)
                return false;

            // Links the part to the job in storage, then caches it in partsById so the caller's
            // lookup at partsById[item.PartId] succeeds.
            jobPartService.EnsurePartIsSavedToJob(item.JobId, part.PartID);

            part.JobID = item.JobId;
            partsById[part.PartID] = part;

            return true;
        }

        private void AddOptimizedStocks(Job job, StockListItems optimizedStocks, MiscPartList miscPartList,
            PartDictionary partsById, Finish jobFinish)
        {
            // One entry per distinct part and cut length, and its quantity is the number of cut
            // pieces in that group.
            foreach (var stockGroup in optimizedStocks
                                       .GroupBy(s => new {s.PartId, s.Length})
                                       .Select(g => new {g.Key.PartId, g.Key.Length, Quantity = g.Count()}))
            {
                var part = partsById[stockGroup.PartId];
                // Stock and Extrusion parts are never sold by package, so their package quantity
                // is forced to 1.
                var isPackaged = part.PackageQuantity > 0 && part.PartType != "Stock" && part.PartType != "Extrusion";
                // The finish chosen is the part finish whose index matches the job finish, else
                // the part's first finish, else a "None" placeholder with index -1.
                var jobPartFinish =
                    part.Finishes.FirstOrDefault(pf => pf.Index == jobFinish.Index) ??
                    part.Finishes.FirstOrDefault() ??
                    new PartFinish
                    {
                        FinishName = "None",
                        Index = -1
                    };
                finishes.TryGetValue(jobPartFinish.FinishName, out var partFinish);
                MiscPart miscPart = new MiscPart
                {
                    JobId = job.Id,
                    PartId = stockGroup.PartId,
                    Quantity = stockGroup.Quantity,
                    PackageQuantity = isPackaged ? part.PackageQuantity : 1,
                    UnitPrice =
                        part.GetPriceOrDefault(jobPartFinish.Index) *
                        (decimal) (stockGroup.Length / ((part.StockLength > 0) ? part.StockLength : 288)),
                    StockLength = stockGroup.Length,
                    AddedBy = "Optimizer",
                    PartNumber = GetFullPartNumber(part, partFinish, stockGroup.Length),
                    PartType = part.PartType,
                    Multiplier = part.Multiplier,
                    Description = part.Description,
                    Weight = part.Weight,
                    Supplier = part.Supplier,
                    FinishName = jobPartFinish.FinishName
                };
                miscPartList.Add(miscPart);
            }

            // Every inventory-sourced piece is also counted in the loop above; this loop adds an
            // offsetting negative entry per group, so totals that include inventory only count
            // what must be bought.
            foreach (var stockGroup in optimizedStocks.Where(s => s.IsFromInventory)
                .GroupBy(s => new {s.PartId, s.Length})
                .Select(g => new {g.Key.PartId, g.Key.Length, Quantity = g.Count()}))
            {
                var part = partsById[stockGroup.PartId];
                var isPackaged = part.PackageQuantity > 0 && part.PartType != "Stock" && part.PartType != "Extrusion";
                var jobPartFinish =
                    part.Finishes.FirstOrDefault(pf => pf.Index == jobFinish.Index) ??
                    part.Finishes.FirstOrDefault() ??
                    new PartFinish
                    {
                        FinishName = "None",
                        Index = -1
                    };
                finishes.TryGetValue(jobPartFinish.FinishName, out var partFinish);
                MiscPart miscPart = new MiscPart
                {
                    JobId = job.Id,
                    PartId = stockGroup.PartId,
                    Quantity = -stockGroup.Quantity,
                    PackageQuantity = isPackaged ? part.PackageQuantity : 1,
                    UnitPrice =
                        part.GetPriceOrDefault(jobPartFinish.Index) *
                        (decimal) (stockGroup.Length / ((part.StockLength > 0) ? part.StockLength : 288)),
                    StockLength = stockGroup.Length,
                    AddedBy = "Inventory",
                    Save = true,
                    PartNumber = GetFullPartNumber(part, partFinish, stockGroup.Length),
                    PartType = part.PartType,
                    Multiplier = part.Multiplier,
                    Description = part.Description,
                    Weight = part.Weight,
                    Supplier = part.Supplier,
                    FinishName = jobPartFinish.FinishName
                };
                miscPartList.Add(miscPart);
            }
        }

        /// <summary>
        /// Generated parts are merged per part and finish name, and fractional summed quantities
        /// are rounded up: 1.5 + 2.25 = 3.75 becomes 4.
        /// </summary>
        private void AddGeneratedMiscParts(Job job, MiscPartList generatedMiscParts, MiscPartList miscPartList,
            PartDictionary partsById, Finish jobFinish)
        {
            foreach (var miscPartGroup in generatedMiscParts.GroupBy(mp => new {mp.PartId, mp.FinishName})
                .Select(g => new
                {
                    g.Key.PartId,
                    g.Key.FinishName,
                    Quantity = g.Sum(mp => mp.Quantity),
                    Handling = g.First().Handling
                }))
            {
                var part = partsById[miscPartGroup.PartId];

                // The price comes from the part finish named like the job finish, else the first
                // one with a nonzero price, else the first one, else a zero-priced "None"
                // placeholder.
                var partFinish =
                    part.Finishes.FirstOrDefault(f => f.FinishName == jobFinish.Name) ??
                    part.Finishes.FirstOrDefault(f => f.UnitPrice.GetValueOrDefault() != 0) ??
                    part.Finishes.FirstOrDefault() ??
                    new PartFinish
                    {
                        FinishName = "None", Index = -1, UnitPrice = 0
                    };
                // An unknown finish name gets a blank Finish, which only affects the part-number
                // suffix.
                var finish = finishes.ContainsKey(partFinish.FinishName) ? finishes[partFinish.FinishName] : new Finish();
                MiscPart miscPart = new MiscPart
                {
                    JobId = job.Id,
                    PartId = miscPartGroup.PartId,
                    Quantity = (int) System.Math.Ceiling(miscPartGroup.Quantity),
                    PackageQuantity = part.PackageQuantity > 0 ? part.PackageQuantity : 1,
                    UnitPrice = partFinish.UnitPrice ?? 0,
                    StockLength = part.StockLength,
                    AddedBy = "System",
                    Save = false,
                    PartNumber = GetFullPartNumber(part, finish, part.StockLength),
                    PartType = part.PartType,
                    Multiplier = part.Multiplier,
                    Description = part.Description,
                    Weight = part.Weight,
                    Supplier = part.Supplier,
                    FinishName = partFinish.FinishName
                };
                miscPartList.Add(miscPart);
            }
        }


        /// <summary>
        /// The finish suffix is added only when the part has more than one finish, and a null
        /// finish adds nothing. For example, format "{0}{1}{2}" with base "A100", suffix "BK" and
        /// length 150 gives "A100BK1206", while the default "{0}{1}" ignores the length.
        /// </summary>
        private string GetFullPartNumber(Part part, Finish finish, double stockLength)
        {
            var basePartNumber = part.PartNumber;
            var finishPart = part.Finishes.Count > 1 ? finish?.PartSuffix : string.Empty;
            var stockLengthPart = stockLength > 0 ? GetStockLengthString(stockLength) : string.Empty;

            return string.Format(fullPartNumberFormat, basePartNumber, finishPart, stockLengthPart);
        }

        /// <summary>
        /// Rounds up to whole inches before splitting into feet and inches, so 150.2 becomes 151,
        /// which is 12 ft 7 in and gives "1207".
        /// </summary>
        private string GetStockLengthString(double stockLength)
        {
            if (stockLength <= 0)
                return string.Empty;

            var stockLengthInInches = (int) System.Math.Ceiling(stockLength);

            if (stockLengthFormat == "ffii")
            {
                var feetPart = stockLengthInInches / 12;
                var inchesPart = stockLengthInInches % 12;

                return $"{feetPart:00}{inchesPart:00}";
            }

            // No format means no length suffix; any other format value throws.
            if (string.IsNullOrEmpty(stockLengthFormat))
                return string.Empty;

            throw new System.FormatException("The Stock Length Part Suffix Format of '" + stockLengthFormat + "' is not a valid.");
        }

        /// <summary>
        /// Both fields are reset on every call, so the format always follows the catalog database
        /// currently connected.
        /// </summary>
        private void UpdatePartNumberFormat()
        {
            stockLengthFormat = null;
            fullPartNumberFormat = "{0}{1}";

            // A case-insensitive substring match on the catalog database file path switches to
            // numbers that carry a feet-and-inches length suffix.
            if (appService.CatalogConnection.GetDatabaseFilePath().IndexOf("ykk", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                stockLengthFormat = "ffii";
                fullPartNumberFormat = "{0}{1}{2}";
            }
        }

        public MiscPartList GetFinalPartsItemSums(MiscPartList miscPartList, bool factorInInventory)
        {
            return new MiscPartList(RefreshFinalPartsSumItems(miscPartList, factorInInventory));
        }

        /// <summary>
        /// With factorInInventory false, the negative "Inventory" entries are left out, so the
        /// totals show gross usage.
        /// </summary>
        public List<FinalPartsSumItem> RefreshFinalPartsSumItems(MiscPartList miscPartList, bool factorInInventory)
        {
            var miscPartsToFilter = factorInInventory ? miscPartList.ToList() : miscPartList.Where(mp => mp.AddedBy != "Inventory").ToList();
            var parts = miscPartsToFilter.GroupBy(mp => new {mp.PartNumber, mp.StockLength, mp.FinishName});
            var finalParts = new List<FinalPartsSumItem>();
            foreach (var partGroup in parts)
            {
                // The first item in a group supplies the shared descriptive fields; Recalculate
                // then derives the quantity and weight from all items in the group.
                var location = new FinalPartsSumItem(partGroup.First());
                location.SourceItems.AddRange(partGroup.ToList());
                location.Recalculate();
                finalParts.Add(location);
            }

            return finalParts;
        }
    }

    [ComVisible(true), Guid("CDED4851-9BD8-4B96-8658-BBFAF9A19692"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class FinalPartsSumItem : MiscPart
    {
        /// <summary>
        /// Copies the descriptive and pricing fields but not the quantity, which Recalculate fills
        /// in from SourceItems.
        /// </summary>
        public FinalPartsSumItem(MiscPart mp)
        {
            PartId = mp.PartId;
            PartNumber = mp.PartNumber;
            Description = mp.Description;
            PartType = mp.PartType;
            StockLength = mp.StockLength;
            PackageQuantity = mp.PackageQuantity;
            HardwareCat = mp.HardwareCat;
            Supplier = mp.Supplier;
            Weight = mp.Weight;
            Multiplier = mp.Multiplier;
            UnitPrice = mp.UnitPrice;
            FinishName = mp.FinishName;
            SourceItems = new List<MiscPart>();

        }

        public double TotalWeight { get; set; }

        public FinalPartsSumItem()
        {
            SourceItems = new List<MiscPart>();
        }

        public List<MiscPart> SourceItems { get; set; }

        /// <summary>
        /// Sums over SourceItems, so negative inventory entries reduce both totals: quantities 10
        /// and -3 at weight 2 give Quantity 7 and TotalWeight 14.
        /// </summary>
        public void Recalculate()
        {
            Quantity = 0;
            TotalWeight = 0;
            foreach (var item in SourceItems)
            {
                Quantity += item.Quantity;
                TotalWeight += item.Weight * item.Quantity;
            }
        }
    }
}
