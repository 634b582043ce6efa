/*
 * Computes totals for the active elevation's pane: counts of cuts, glass, entrances, door leaves,
 * joints and bridges, areas and perimeters scaled by the vendor's unit system, labor minutes, and
 * the labor ruleset name. All values come from the app service's job data cache entry for the
 * active elevation. OnNavigatedTo subscribes to events on the UI thread. An active-elevation
 * change, a cut-list update or regenerated metadata for the active elevation triggers a full
 * recalculation. Narrower events refresh only the glass count, the labor minutes or the ruleset
 * label. The converter at the end turns minute totals into an hours-and-minutes string.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Editor.Totals
{
    /// <summary>
    /// Interaction logic for ElevationTotalsView.xaml
    /// </summary>
    public partial class ElevationTotalsView : UserControl
    {
        public ElevationTotalsView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Backs the pane; every total is a bound property whose setter raises change notification
    /// through SetProperty.
    /// </summary>
    public class ElevationTotalsViewModel : BindableBase, IPaneModel, INavigationAware, IRegionManagerAware, IWindowManagerAware
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IAppService appService;

        public string Header { get; set; } = "Elevation Totals";

        public ElevationTotalsViewModel(IEventAggregator eventAggregator, IAppService appService)
        {
            this.eventAggregator = eventAggregator;
            this.appService = appService;
            // The pane starts docked on the right; Position stays settable afterwards.
            Position = Telerik.Windows.Controls.Docking.DockState.DockedRight;
        }

        public Telerik.Windows.Controls.Docking.DockState Position { get; set; }
        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        private int _metalCuts;
        public int MetalCuts
        {
            get => _metalCuts;
            set => SetProperty(ref _metalCuts, value);
        }

        private int _glassCount;
        public int GlassCount
        {
            get => _glassCount;
            set { SetProperty(ref _glassCount, value); RaisePropertyChanged(); }
        }

        private int _entranceCount;
        public int EntranceCount
        {
            get => _entranceCount;
            set => SetProperty(ref _entranceCount, value);
        }

        private int _doorsLeafCount;
        public int DoorLeafCount
        {
            get => _doorsLeafCount;
            set => SetProperty(ref _doorsLeafCount, value);
        }

        private int _joints;
        public int Joints
        {
            get => _joints;
            set => SetProperty(ref _joints, value);
        }

        private int _memberToMemberJoints;
        public int MemberToMemberJoints
        {
            get => _memberToMemberJoints;
            set => SetProperty(ref _memberToMemberJoints, value);
        }

        private int _edgeJoints;
        public int EdgeJoints
        {
            get => _edgeJoints;
            set => SetProperty(ref _edgeJoints, value);
        }

        private int _receptorJoints;
        public int ReceptorJoints
        {
            get => _receptorJoints;
            set => SetProperty(ref _receptorJoints, value);
        }

        private int _bridges;
        public int Bridges
        {
            get => _bridges;
            set => SetProperty(ref _bridges, value);
        }

        private double _area;
        public double Area
        {
            get => _area;
            set => SetProperty(ref _area, value);
        }

        private int _framePerimeter;
        public int FramePerimeter
        {
            get => _framePerimeter;
            set => SetProperty(ref _framePerimeter, value);
        }

        private int _glassPerimeter;
        public int GlassPerimeter
        {
            get => _glassPerimeter;
            set => SetProperty(ref _glassPerimeter, value);
        }

        private double _laborMinutes;
        public double LaborMinutes
        {
            get => _laborMinutes;
            set => SetProperty(ref _laborMinutes, value);
        }

        private double _laborFabricationMinutes;
        public double LaborFabricationMinutes
        {
            get => _laborFabricationMinutes;
            set => SetProperty(ref _laborFabricationMinutes, value);
        }

        private double _laborInstallMinutes;
        public double LaborInstallMinutes
        {
            get => _laborInstallMinutes;
            set => SetProperty(ref _laborInstallMinutes, value);
        }

        private double _laborGlazingMinutes;
        public double LaborGlazingMinutes
        {
            get => _laborGlazingMinutes;
            set => SetProperty(ref _laborGlazingMinutes, value);
        }

        private double _laborMiscMinutes;
        public double LaborMiscMinutes
        {
            get => _laborMiscMinutes;
            set => SetProperty(ref _laborMiscMinutes, value);
        }

        private double _glassArea;
        public double GlassArea
        {
            get => _glassArea;
            set => SetProperty(ref _glassArea, value);
        }

        /// <summary>
        /// Starts at "None", the same value that ZeroOutTotals and UpdateLaborConfigurationDisplay
        /// write when no ruleset applies.
        /// </summary>
        private string? _laborRulesetDisplayName = "None";
        public string LaborRulesetDisplayName
        {
            get => _laborRulesetDisplayName;
            set => SetProperty(ref _laborRulesetDisplayName, value);
        }

        private bool _hasLaborConfiguration;
        public bool HasLaborConfiguration
        {
            get => _hasLaborConfiguration;
            set => SetProperty(ref _hasLaborConfiguration, value);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // ThreadOption.UIThread makes each handler, and so each property setter, run on the UI
            // thread whatever thread publishes the event.
            eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(MetadataWasGeneratedForElevations, ThreadOption.UIThread);
            eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(ActiveElevationChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<ElevationLaborSummariesUpdatedEvent>().Subscribe(OnElevationLaborSummariesUpdated, ThreadOption.UIThread);
            eventAggregator.GetEvent<ElevationGlassUpdatedEvent>().Subscribe(OnElevationGlassUpdated, ThreadOption.UIThread);
            eventAggregator.GetEvent<CutListUpdatedEvent>().Subscribe(OnCutListUpdated, ThreadOption.UIThread);
            // Both labor-configuration events share one handler, because either change only
            // affects the ruleset label.
            eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Subscribe(OnLaborConfigurationContextChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(OnLaborConfigurationContextChanged, ThreadOption.UIThread);
        }

        // Move needed as glass may be updated on entrance without updated metadata cache
        private void OnElevationGlassUpdated(ElevationGlassUpdatedEventArgs args)
        {
            var activeElevationDataCache = GetActiveElevationDataCache();
            // Glass updates for other elevations, or those arriving when the active elevation has
            // no cache entry, are ignored; only GlassCount changes here.
            if (activeElevationDataCache == null || activeElevationDataCache.ElevationId != args.ElevationId)
            {
                return;
            }

            CalculateGlassCount(activeElevationDataCache);
        }

        /// <summary>
        /// Returns null when there is no job cache, no active elevation, or no cache entry under
        /// the active elevation's id.
        /// </summary>
        private ElevationDataCache? GetActiveElevationDataCache()
        {
            var jobDataCache = appService.JobDataCache;
            var activeElevation = appService.ActiveElevation;

            if (jobDataCache == null || activeElevation == null)
            {
                return null;
            }

            jobDataCache.Elevations.TryGetValue(activeElevation.Id, out ElevationDataCache? activeElevationDataCache);
            return activeElevationDataCache;
        }

        private void OnElevationLaborSummariesUpdated()
        {
            var activeElevationDataCache = GetActiveElevationDataCache();
            if (activeElevationDataCache == null)
            {
                return;
            }

            var laborSummary = activeElevationDataCache.LaborSummary;
            // Entrance minutes are folded into fabrication and install. For example, Fab 120,
            // EntranceFab 30, Install 60, EntranceInstall 15, Glazing 40 and Misc 10 give 150, 75,
            // 40 and 10, and LaborMinutes 275, which is the sum of the four shown parts.
            LaborFabricationMinutes = laborSummary.FabMinutes + laborSummary.EntranceFabMinutes;
            LaborGlazingMinutes = laborSummary.GlazingMinutes;
            LaborInstallMinutes = laborSummary.InstallMinutes + laborSummary.EntranceInstallMinutes;
            LaborMiscMinutes = laborSummary.MiscMinutes;
            LaborMinutes = laborSummary.FabMinutes + laborSummary.InstallMinutes + laborSummary.GlazingMinutes + laborSummary.MiscMinutes + laborSummary.EntranceFabMinutes + laborSummary.EntranceInstallMinutes;
        }

        /// <summary>
        /// Requests the Calculation of the Totals for the active elevation
        /// </summary>
        public void CalculateElevationTotals()
        {
            //get the active elevation
            var activeElevationDataCache = GetActiveElevationDataCache();

            //ensure that the active elevation was processed
            if(activeElevationDataCache == null)
            {
                //Reset all totals to zero
                ZeroOutTotals();
                // The labor label is still refreshed with zeroed totals, since it reads the job
                // and active elevation directly and can name a ruleset without a cache entry.
                UpdateLaborConfigurationDisplay();
                return;
            }

            if (activeElevationDataCache.Metadata == null)
            {
                // reset all totals to zero
                ZeroOutTotals();
                UpdateLaborConfigurationDisplay();
                return;
            }
            // Clear Previous
            ZeroOutTotals();

            // Without a job the totals stay at the zeros just written, because the unit system
            // comes from the job's vendor.
            if (appService.Job == null)
            {
                UpdateLaborConfigurationDisplay();
                return;
            }

            //identify the unit type
            var isMetric = appService.Job.Vendor.IsMetric;
            Joints = activeElevationDataCache.Metadata.JointCount;
            // Copies the same JointCount value that Joints receives.
            MemberToMemberJoints = activeElevationDataCache.Metadata.JointCount;
            EdgeJoints = activeElevationDataCache.Metadata.EdgeJointCount;
            ReceptorJoints = activeElevationDataCache.Metadata.ReceptorJointCount;
            Bridges = activeElevationDataCache.Metadata.BridgeCount;
            // Counts the entries in UnexpandedCutList, not any per-entry quantity.
            MetalCuts = activeElevationDataCache.UnexpandedCutList.Count;
            CalculateGlassCount(activeElevationDataCache);
            CalculateArea(activeElevationDataCache.Metadata, isMetric);
            CalculateFramePerimeter(activeElevationDataCache.Metadata, isMetric);
            CalculateGlassPerimeter(activeElevationDataCache.Metadata, isMetric);
            // Must come after ZeroOutTotals, because it adds to EntranceCount and DoorLeafCount
            // instead of assigning them.
            CalculateDoorPerimeterAndCount(activeElevationDataCache.Metadata);
            CalculateGlassArea(activeElevationDataCache.Metadata, isMetric);

            // Labor minutes are filled last from the cache's LaborSummary; the ruleset label is
            // then refreshed, since ZeroOutTotals reset it to "None".
            OnElevationLaborSummariesUpdated();
            UpdateLaborConfigurationDisplay();
        }

        private void CalculateGlassCount(ElevationDataCache activeElevationDataCache)
        {
            // GlassCount is the number of items in GlassCuts. It also runs alone from
            // OnElevationGlassUpdated.
            GlassCount = activeElevationDataCache.GlassCuts.Count();
        }

        /// <summary>
        /// Also resets the ruleset fields, so callers follow it with
        /// UpdateLaborConfigurationDisplay.
        /// </summary>
        private void ZeroOutTotals()
        {
            MetalCuts = 0;
            GlassCount = 0;
            EntranceCount = 0;
            DoorLeafCount = 0;

            Joints = 0;
            MemberToMemberJoints = 0;
            EdgeJoints = 0;
            ReceptorJoints = 0;
            Bridges = 0;

            Area = 0;
            FramePerimeter = 0;
            GlassPerimeter = 0;

            LaborMinutes = 0;
            LaborFabricationMinutes = 0;
            LaborInstallMinutes = 0;
            LaborGlazingMinutes = 0;
            LaborMiscMinutes = 0;
            GlassArea = 0;

            HasLaborConfiguration = false;
            LaborRulesetDisplayName = "None";
        }
        private void OnLaborConfigurationContextChanged()
        {
            UpdateLaborConfigurationDisplay();
        }

        private void UpdateLaborConfigurationDisplay()
        {
            var job = appService.Job;
            var elevationWrapperModel = appService.ActiveElevation;

            if (job == null || elevationWrapperModel == null)
            {
                HasLaborConfiguration = false;
                LaborRulesetDisplayName = "None";
                return;
            }

            var activeElevation = elevationWrapperModel.Model;
            var laborId = activeElevation.Labor?.RulesetId;

            // The active elevation has no ruleset id, so the label shows "None".
            if (string.IsNullOrEmpty(laborId))
            {
                HasLaborConfiguration = false;
                LaborRulesetDisplayName = "None";  // literally signifies that no global nor job wide labor rulset was found
                return;
            }

            var elevationLaborConfig = job.LaborRulesets.FirstOrDefault(rs => rs.Id == laborId);

            // The flag is true whenever an id is set, even when the job has no ruleset with that
            // id; then the label shows "<error: missing config>".
            HasLaborConfiguration = true;
            LaborRulesetDisplayName = (elevationLaborConfig?.Name ?? "<error: missing config>");
        }

        /// <summary>
        /// Calculates the door perimeter and count from the Metadata
        /// </summary>
        /// <param name="metadata"></param>
        private void CalculateDoorPerimeterAndCount(ElevationMetadata metadata)
        {
            //Entrance Door Perimeter
            foreach (MetaEntrance entrance in metadata.Entrances.Where(e => !e.InvalidEntrance))
            {
                // Entrances flagged InvalidEntrance are skipped; a valid entrance counts even with
                // no DoorLeaf1. For example, one pair, one single and one leafless entrance give
                // EntranceCount 3 and DoorLeafCount 3.
                EntranceCount++;
                if(entrance.DoorLeaf1 != null)
                {
                    // Only DoorLeaf1 is examined; a Pair hand counts as two leaves.
                    if(entrance.DoorLeaf1.Hand == Models.Hand.Pair)
                    {
                        DoorLeafCount += 2;
                    }
                    else
                    {
                        DoorLeafCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the glass perimeter from the Metadata
        /// </summary>
        /// <param name="metadata"></param>
        private void CalculateGlassPerimeter(ElevationMetadata metadata, bool isMetric)
        {
            // Null metadata yields 0. For example, 12.5 rounds to 13 and 12.49 to 12.
            var rawVal = metadata?.ElevationGlassPerimeter ?? 0d;
            //round away from 0 since 0.5 == 1
            GlassPerimeter = (int)Math.Round(rawVal, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Calculates the Area of frame for the Metadata
        /// </summary>
        /// <param name="metadata"></param>
        private void CalculateArea(ElevationMetadata metadata, bool isMetric)
        {
            double rawVal = metadata.ElevationRegionArea;
            if (isMetric)
            {
                // Metric keeps one decimal after dividing by 1,000,000, so 2,345,678 gives 2.3.
                // Imperial divides by 144 and rounds up, so 2900 gives 20.14, shown as 21.
                rawVal = Math.Round(rawVal / 1000000, 1);
                Area = rawVal;
            }
            else
            {
                rawVal = rawVal / 144;
                //round up
                Area = (int)Math.Ceiling(rawVal);
            }
        }

        /// <summary>
        /// Calculates the Area of glass for the Metadata
        /// </summary>
        /// <param name="metadata"></param>
        private void CalculateGlassArea(ElevationMetadata metadata, bool isMetric)
        {
            // Sums LiteRegionArea over all lites; with no lites the total is 0.
            double area = metadata.Lites.Sum(l => l.LiteRegionArea);

            if (isMetric)
            {
                // Unlike the frame Area, metric glass area also rounds up to a whole number:
                // 1,200,000 gives 1.2, shown as 2.
                area = (int)Math.Ceiling(area / 1000000);
                GlassArea = area;
            }
            else
            {
                area = area / 144;
                //round up
                GlassArea = (int)Math.Ceiling(area);
            }
        }

        /// <summary>
        /// Calculates the perimeter of frame from the Metadata
        /// </summary>
        /// <param name="metadata"></param>
        private void CalculateFramePerimeter(ElevationMetadata metadata, bool isMetric)
        {
            if (isMetric)
            {
                // A null ElevationRegion gives 0. Metric divides by 1000 and imperial by 12, both
                // rounding up: 2450 gives 3, and 100 gives 8.33, shown as 9.
                var perimeter = (metadata.ElevationRegion?.GetPerimeter() ?? 0) / 1000;
                FramePerimeter = (int)Math.Ceiling(perimeter);
            }
            else
            {
                var perimeter = (metadata.ElevationRegion?.GetPerimeter() ?? 0) / 12;
                //round up
                FramePerimeter = (int)Math.Ceiling(perimeter);
            }
        }

        /// <summary>
        /// Handles metadata being regenerated for any elevation of the active job
        /// </summary>
        /// <param name="e"></param>
        private void MetadataWasGeneratedForElevations(ElevationsMetadataGeneratedEventArgs e)
        {
            //check if active elevation was updated
            var activeElevation = appService.ActiveElevation;
            // With no active elevation there is nothing to refresh, and the current totals are
            // left as they are.
            if (activeElevation == null) return;

            //if it was, retrieve new totals
            if(e.UpdatedMetadataList.Any(m => m != null && m.ElevationId == activeElevation.Id))
            {
                // Recalculates only when the updated list holds metadata for the active
                // elevation's id; null entries are skipped.
                CalculateElevationTotals();
            }
        }

        private void ActiveElevationChanged(ElevationWrapper e)
        {
            // Any change of active elevation recalculates everything, zeroing the totals if the
            // new elevation has no cache entry.
            CalculateElevationTotals();
        }

        private void OnCutListUpdated(CutListUpdatedEventArgs args)
        {
            // A cut-list update also changes MetalCuts and GlassCount, so all totals are
            // recomputed.
            CalculateElevationTotals();
        }
    }
    public class MinutesToHoursAndMinutesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
            {
                // A null or unset binding value shows a placeholder text instead of throwing.
                return "<binding err>";
            }

            // The value must be a boxed double; the unboxing cast throws for any other type,
            // including int.
            var minutes = (double)value;

            // The modulo 60 retrieves the extra minutes after decomposing hours, round for accuracy
            var m = (int)Math.Round(minutes, MidpointRounding.AwayFromZero) % 60;
            // The remainder comes from the rounded total, and the hours from the unrounded total
            // minus it. For example, 125.4 gives 5 minutes and round(2.007) = 2 hours, "2h 5m".
            // And 59.6 gives 0 minutes and round(0.993) = 1 hour, "1h 0m".
            var h = (int)Math.Round((minutes - m) / 60, MidpointRounding.AwayFromZero);
            
            return $"{h}h {m}m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is for one-way display only.
            throw new NotSupportedException();
        }
    }
}
