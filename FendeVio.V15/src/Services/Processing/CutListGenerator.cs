/*
 * Builds a job's cut list from two sources. First it expands every elevation cut into one or more
 * items sized to fit usable stock. Then it merges in the job's saved cut list items, refreshing
 * each from current part and elevation data. A saved item marked Deleted removes every compiled
 * item with the same elevation, label and part. Job must be set before CompileCutList is called.
 * The three result lists are replaced only at the end, between the compiling and compiled events.
 */
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Utilities;

namespace FendeVio.Services.Processing
{
    [ComVisible(true), Guid("7ad84bc8-4af0-461b-b2d9-3771da1b7091"), ClassInterface(ClassInterfaceType.None), 
     ComDefaultInterface(typeof(ICutListGenerator)), ComSourceInterfaces(typeof(ICutListGeneratorEvents))]
    public class CutListGenerator : ICutListGenerator
    {
        private delegate void CutListCompiledHandler();
        private delegate void CutListCompilingHandler();
        private readonly ICutListItemService cutListItemService;
        private readonly IVendorSettingsService _vendorSettingsService;
        /// <summary>
        /// Used as the stock length for any part whose own StockLength is not positive.
        /// </summary>
        private const double DEFAULT_STOCK_LENGTH = 288;

        /// <summary>
        /// Initializes a new instance of the <see cref="CutListGenerator"/> class.
        /// </summary>
        public CutListGenerator(ICutListItemService cutListItemService, IVendorSettingsService vendorSettingsService)
        {
            this.cutListItemService = cutListItemService;
            _vendorSettingsService = vendorSettingsService;
            // Starts the result lists empty so they are non-null before the first compile.
            this.GeneratedCutsListItems = new CutListItems();
            this.ModifiedCutsListItems = new CutListItems();
            this.CompiledCutList = new CutListItems();
        }

        public Job Job { get; set; }

        public CutListItems GeneratedCutsListItems { get; set; }

        public CutListItems ModifiedCutsListItems { get; set; }

        public CutListItems CompiledCutList { get; set; }

        private event CutListCompilingHandler CutListCompiling;

        private event CutListCompiledHandler CutListCompiled;

        /// <summary>
        /// Start of the generation and compilation process.
        /// </summary>
        public void CompileCutList()
        {
            OnCutListCompiling();
            var vendorSettings = _vendorSettingsService.Find();
            PartDictionary parts = this.Job.Parts;
            int recordNumber = 1;
            var generatedItems = new CutListItems();
            var compiledItems = new CutListItems();
            // Saved items for this job are fetched first; they are merged only after all generated
            // items exist, so their removals can see them.
            var modifiedItems = cutListItemService.FindByJobId(this.Job.Id);
            foreach (var elevation in this.Job.Elevations)
            {
                foreach (var jobCut in elevation.JobCuts)
                {
                    Part part = null;
                    parts.TryGetValue(jobCut.PartID, out part);
                    // A cut whose part is not in the job's part dictionary is skipped and produces
                    // no items.
                    if (part == null) continue;

                    var finish = part.GetPriceOrDefault(elevation.FinishColumn);

                    // The X length is used when positive; otherwise the Y length is used. The
                    // result is rounded down to the elevation's precision before splitting.
                    var length = jobCut.LengthX > 0 ? jobCut.LengthX : jobCut.LengthY;
                    length = MathEx.RoundDownToPrecision(length, elevation.Settings.Precision);
                    int j = 1;
                    // Each pass emits one item of at most the usable stock length and subtracts it
                    // from the remainder. For example, stock 288 with cleanup cuts of 1 at each
                    // end leaves 286 usable, so a 600 cut becomes 286, 286 and 28. A non-positive
                    // length emits nothing.
                    while (length > 0)
                    {
                        CutListItem item = new CutListItem();
                        item.JobId = Job.Id;
                        item.PartId = part.PartID;
                        item.PartNumber = part.PartNumber;
                        var stockLength = part.StockLength > 0 ? part.StockLength : DEFAULT_STOCK_LENGTH;
                        item.StockLength = stockLength;
                        item.Description = part.Description;
                        item.AddedBy = "Framing System";
                        item.Quantity = jobCut.ElevationQuantity;
                        item.PanelNumber = jobCut.PanelNumber;
                        item.PartType = jobCut.PartType;
                        item.Label = jobCut.Label;
                        item.Cost = (double)finish;
                        item.Multiplier = (double)part.Multiplier;
                        item.Weight = (double)part.Weight;
                        // Parts flagged as not needing cleanup cuts may use the whole stock
                        // length; all other parts lose the vendor's start and end cleanup lengths.
                        var ignoreCleanupCuts = part.DoesNotNeedCleanupCuts ? 0 : vendorSettings.StockCleanupCutLengthAtStart + vendorSettings.StockCleanupCutLengthAtEnd;
                        item.CutLengthNumber = System.Math.Min(length, item.StockLength - ignoreCleanupCuts);
                        item.ElevationId = jobCut.ElevationId;
                        item.ElevationName = elevation.Name;
                        item.ElevationCode = elevation.Code;
                        item.ElevationSortIndex = elevation.SortIndex;
                        item.Finish = elevation.FinishColor;
                        item.FinishIndex = (short)elevation.FinishColumn;
                        item.RecordNumber = recordNumber;
                        item.FracCutLength = new Fract().MakeFraction(item.CutLengthNumber, false, 64);
                        item.Status = "Not Optimized";
                        generatedItems.Add(item);
                        // The same item instance goes into both lists, so a later change to it
                        // shows in both.
                        compiledItems.Add(item);
                        length -= item.CutLengthNumber;
                        recordNumber++;
                        j++;
                    }
                }
            }

            // Keyed so saved items can be matched by ElevationId below.
            var elevationsById = this.Job.Elevations.ToDictionary();
            foreach (CutListItem item in modifiedItems)
            {
                // Saved items whose part or elevation is no longer in the job are dropped from the
                // compiled list.
                if (parts.ContainsKey(item.PartId) && elevationsById.ContainsKey(item.ElevationId))
                {
                    Part part = parts[item.PartId];
                    Elevation jobElev = elevationsById[item.ElevationId];

                    double finish = (double)part.GetPriceOrDefault(jobElev.FinishColumn);


                    // Removal also covers saved items already added earlier in this loop, so
                    // processing order matters.
                    if (item.State == CutListItemState.Deleted)
                    {
                        var generatedJobCut = compiledItems.FirstOrDefault(cli => cli.ElevationId == item.ElevationId && cli.PartId == item.PartId && cli.Label == item.Label);
                        if (generatedJobCut != null)
                        {
                            //Preserve the PartType of the deleted CutListItem so we dont lose record of the partType.
                            item.PartType = generatedJobCut.PartType;
                        }
                        // The deleted item itself is still added below, so the compiled list keeps
                        // a record of it with its Deleted state.
                        compiledItems.RemoveAll(item.ElevationId, item.Label, item.PartId);
                    }

                    // Saved items are refreshed from the current part and elevation, so price,
                    // stock length and names follow the latest job data rather than what was
                    // stored.
                    item.PartNumber = part.PartNumber;
                    item.StockLength = part.StockLength > 0 ? part.StockLength : DEFAULT_STOCK_LENGTH;
                    item.Description = part.Description;
                    item.Cost = finish;
                    item.Multiplier = (double)part.Multiplier;
                    item.Weight = (double)part.Weight;
                    item.FracCutLength = new Fract().MakeFraction(item.CutLengthNumber, false, 64);

                    item.ElevationName = jobElev.Name;
                    item.Finish = jobElev.FinishColor;
                    item.FinishIndex = (short)jobElev.FinishColumn;
                    item.ElevationCode = jobElev.Code;
                    item.ElevationSortIndex = jobElev.SortIndex;

                    // Record numbers continue from where generated items stopped, keeping them
                    // unique across the compiled list.
                    item.RecordNumber = recordNumber;
                    item.Status = "Not Optimized";
                    compiledItems.Add(item);
                    recordNumber++;
                }
            }

            this.CompiledCutList = compiledItems;
            this.GeneratedCutsListItems = generatedItems;
            this.ModifiedCutsListItems = modifiedItems;
            OnCutListCompiled();
        }

        private void OnCutListCompiling()
        {
            this.CutListCompiling?.Invoke();
        }

        private void OnCutListCompiled()
        {
            this.CutListCompiled?.Invoke();
        }
    }
}
