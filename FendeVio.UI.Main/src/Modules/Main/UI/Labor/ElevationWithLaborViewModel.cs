using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Represents a single elevation within a frame, along with its effective labor
    /// configuration and the merged set of labor line items. The merged list contains
    /// both template-sourced items (which can be overridden or deleted) and job-specific
    /// additions (marked with the New line item state).
    /// </summary>
    public class ElevationWithLaborViewModel : BindableBase
    {
        private string _elevationId = string.Empty;
        private string _mark = string.Empty;
        private string _laborConfigurationId;
        private string _laborConfigurationName;
        private ObservableCollection<ElevationLaborLineItemViewModel> _mergedLineItems = new ObservableCollection<ElevationLaborLineItemViewModel>();
        private LaborRulesetOption _selectedConfigOption;

        /// <summary>
        /// Unique identifier for the elevation within the frame.
        /// </summary>
        public string ElevationId
        {
            get => _elevationId;
            set => SetProperty(ref _elevationId, value);
        }

        /// <summary>
        /// Display label for the elevation.
        /// </summary>
        public string Mark
        {
            get => _mark;
            set => SetProperty(ref _mark, value);
        }

        /// <summary>
        /// The ID of the labor configuration currently applied to this elevation.
        /// </summary>
        public string LaborConfigurationId
        {
            get => _laborConfigurationId;
            set
            {
                // HasLaborConfig is computed from the ID, so it must be raised again whenever the
                // ID changes.
                if (SetProperty(ref _laborConfigurationId, value))
                    RaisePropertyChanged(nameof(HasLaborConfig));
            }
        }

        /// <summary>
        /// Display name of the effective labor configuration.
        /// </summary>
        public string LaborConfigurationName
        {
            get => _laborConfigurationName;
            set => SetProperty(ref _laborConfigurationName, value);
        }

        /// <summary>
        /// True when a labor configuration has been resolved for this elevation.
        /// </summary>
        public bool HasLaborConfig => LaborConfigurationId != null;

        /// <summary>
        /// Merged collection of line items for display in the DataGrid. Contains both
        /// template-based items and job-specific additions.
        /// </summary>
        public ObservableCollection<ElevationLaborLineItemViewModel> MergedLineItems
        {
            get => _mergedLineItems;
            // Swapping the whole collection does not raise HasAdditionalLineItems, and neither do
            // edits inside it.
            set => SetProperty(ref _mergedLineItems, value);
        }

        /// <summary>
        /// True if this elevation has any line items that are job-specific additions
        /// (not from the template).
        /// </summary>
        public bool HasAdditionalLineItems =>
            MergedLineItems?.Any(i => i.LineItemState == LaborLineItemState.Added) == true;

        /// <summary>
        /// The currently selected dropdown option. Selecting an option that holds a
        /// configuration notifies the parent; divider items are ignored.
        /// </summary>
        public LaborRulesetOption SelectedConfigOption
        {
            get => _selectedConfigOption;
            set
            {
                // Ignore divider items — they are not real configurations
                if (value?.IsDivider == true) return;
                // Picking the same option again raises nothing, so the parent is not reapplied.
                if (SetProperty(ref _selectedConfigOption, value))
                {
                    // Only notify for real configurations
                    if (value?.Configuration != null)
                        OnConfigSelected?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Called when the user selects a different labor configuration from the dropdown.
        /// </summary>
        public Action<ElevationWithLaborViewModel> OnConfigSelected { get; set; }
    }
}
