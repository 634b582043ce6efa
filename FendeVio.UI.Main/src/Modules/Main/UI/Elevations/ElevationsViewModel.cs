/*
 * Builds the rows of the elevations overview from the active job's cached data. LoadLineItems runs
 * on each navigation to the view and whenever the active job changes and loads, clearing the list
 * and adding one ElevationOverview per processed elevation; closing the job only clears it. Each
 * row joins the elevation's metadata with counts from the cached cut and glass lists, finish and
 * labor names looked up in the job model, entrance and door leaf counts, and a framing description
 * chosen by elevation kind. The vendor's IsMetric flag goes to every row for its unit conversions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using JobDataCache = FendeVio.Core.Processing.JobDataCache;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class ElevationsViewModel : BindableBase, IJobAwareDocumentPaneModel, INavigationAware
    {
        private readonly IAppService _appService;

        private Models.Vendor _vendor;

        public string Title { get; set; } = "Elevations Overview";

        public ObservableCollection<ElevationOverview> Elevations { get; set; } = new ObservableCollection<ElevationOverview>();

        private bool _isBusy;
        private int _displayedResults;
        private int _totalResults;

        public ElevationsViewModel(IAppService appService)
        {
            _appService = appService;
        }

        public bool IsActive { get; set; }
        public Models.Vendor Vendor
        {
            get => _vendor;
            set => SetProperty(ref _vendor, value);
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public int DisplayedResults
        {
            get => _displayedResults;
            set => SetProperty(ref _displayedResults, value);
        }

        public int TotalResults
        {
            get => _totalResults;
            set => SetProperty(ref _totalResults, value);
        }
        /// <summary>
        /// Returning true lets Prism reuse this instance, and OnNavigatedTo then rebuilds the list
        /// each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            LoadLineItems();
        }

        private void LoadLineItems()
        {
            // A missing app service or job cache throws before the list is touched, so the
            // previous rows remain.
            if (_appService?.JobDataCache is null)
            {
                throw new InvalidOperationException("Cannot get elevation data cache because the application job cache is currently null");
            }

            IsBusy = true;
            Elevations.Clear();
            var jobCache = _appService.JobDataCache!;

            Vendor = jobCache.Model.Vendor;

            var isMetric = jobCache.Model.Vendor.IsMetric;
            foreach (var elevationCache in jobCache.Elevations)
            {
                var elevationCacheValue = elevationCache.Value;
                var metadata = elevationCacheValue.Metadata;

                if (metadata == null)
                {
                    // this elevation not processed - no metadata
                    continue;
                }

                var overview = new ElevationOverview(metadata, isMetric);

                overview.CutCount = elevationCacheValue.UnexpandedCutList.Count;
                overview.GlassCount = elevationCacheValue.GlassCuts.Count;
                overview.GlassPerimeter = metadata.ElevationGlassPerimeter;

                overview.Description = elevationCacheValue.Model.Name;
                overview.Mark = elevationCacheValue.Model.Code;
                overview.Quantity = elevationCacheValue.Model.Quantity;

                overview.IntermediateNonDoorHeadHorizontalCount =
                    metadata.HorizontalRows.Count(r => r.IsIntermediateNonDoorHeadHorizontal);

                // The elevation's own finish wins and a null FinishId falls back to the job's; an
                // id with no matching finish leaves FinishName null.
                var finishId = elevationCacheValue.Model.FinishId ?? jobCache.Model.FinishId;
                var elevationFinish = jobCache.Model.Finishes.FirstOrDefault(f => f.Id == finishId);
                overview.FinishName = elevationFinish?.Name;

                // Without a ruleset id LaborConfigurationName stays null; an id with no matching
                // ruleset also gives null.
                if (elevationCacheValue.Model.Labor?.RulesetId is not null)
                {
                    var laborConfig = jobCache.Model.LaborRulesets.FirstOrDefault(lc => lc.Id == elevationCacheValue.Model.Labor.RulesetId);
                    overview.LaborConfigurationName = laborConfig?.Name;
                }

                // Entrances flagged invalid are left out of both the entrance count and the door
                // leaf count; this filter is evaluated again for each of the two uses.
                var entrances = metadata.Entrances.Where(e => e.InvalidEntrance == false);
                overview.EntranceCount = entrances.Count();
                foreach (var entrance in entrances)
                {
                    // Worked count: a Pair-handed frame with DoorLeaf1 adds 2, any other hand adds
                    // 1, and a DoorLeaf2 adds 1 more, so a Pair entrance with both leaves adds 3.
                    // DoorFrame.Hand is read only when DoorLeaf1 is present.
                    if (entrance.DoorLeaf1 != null)
                    {
                        if (entrance.DoorFrame.Hand == Models.Hand.Pair)
                        {

                            overview.DoorLeafCount += 2; //  <DoorFrame><DoorLeaf Qty ="1">w/ Hand = PAIR </DoorLeaf></DoorFrame>
                        }
                        else
                        {
                            overview.DoorLeafCount += 1; //  <DoorFrame><DoorLeaf Qty ="1">SINGLE</DoorLeaf></DoorFrame>

                        }
                        
                    }

                    if (entrance.DoorLeaf2 != null) {

                        overview.DoorLeafCount += 1; //  <DoorFrame><DoorLeaf Qty ="2">SINGLE</DoorLeaf></DoorFrame>
                    }

                    

                }

                // Punch openings take their entrance from the first panel, so their metadata needs
                // at least one panel.
                if (elevationCacheValue.Model.IsPunchOpening)
                {
                    var entrance = metadata.Panels[0].Entrance;
                    // without a system description the door frame and leaf descriptions are combined
                    if (!string.IsNullOrWhiteSpace(entrance.System.Description))
                    {
                        overview.FramingSystemDescription = entrance.System.Description;
                    }
                    else
                    {
                        // Example: frame description "F" with leaf description "L" gives "F | L";
                        // without a leaf description only "F" remains.
                        var description = entrance.DoorFrame.Description;
                        if (entrance.DoorLeaf1?.Description != null)
                        {
                            description += " | " + entrance.DoorLeaf1.Description;
                        }
                        overview.FramingSystemDescription = description;
                    }
                }
                else if (metadata.FramingSystem != null)
                {
                    overview.FramingSystemDescription = metadata.FramingSystem.Description;
                }
                else
                {
                    // Reached when an elevation is neither a punch opening nor has a framing
                    // system.
                    overview.FramingSystemDescription = "Error: Frame or entrance description missing";
                }
                

                Elevations.Add(overview);
            }

            // IsBusy is cleared only after every row has been added within this one call.
            IsBusy = false;
        }

        public void Closed()
        {

        }

        public void Opening()
        {

        }

        /// <summary>
        /// The job argument is not read; rows come from the app service's job cache.
        /// </summary>
        public void OnActiveJobChangedAndLoaded(Models.Job job)
        {
            LoadLineItems();
        }

        public void OnActiveJobClosed()
        {
            // Only the rows are cleared; Vendor and the result counts keep their values.
            Elevations.Clear();
        }
    }
}
