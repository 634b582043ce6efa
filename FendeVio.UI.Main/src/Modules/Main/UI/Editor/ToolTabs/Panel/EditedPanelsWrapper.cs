/*
 * Holds the editable height, fixed width and bulkhead values for a set of panels in the panel tool
 * tab, seeds them from up to three existing commands, and checks them against the elevation's
 * geometry. Each value setter raises a change notification and then calls the base
 * ValidateProperty. The IDataErrorInfo indexer, which data binding queries per property, sends
 * Width, Height and Bulk to their own validators. Width validation needs Verticals, MetaPanels and
 * Metadata to be assigned after construction. All three validators return any exception as a
 * message instead of throwing it.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Panel
{
    public class EditedPanelsWrapper : ValidatableBindableBase, IDataErrorInfo
    {
        /// <summary>
        /// Each command is optional, and a null command leaves its value null, which the validators
        /// treat as valid. IsNotInDrawing becomes true if any given command carries that flag and
        /// otherwise stays false. Fill comes only from the bulkhead command and
        /// AllowElevationWidthChange only from the width command. Values go through their setters,
        /// so notifications and ValidateProperty run here, before Metadata and ElevationWrapper are
        /// assigned at the end.
        /// </summary>
        public EditedPanelsWrapper(string id, IEnumerable<int> panels, PanelHeightCommand heightCommand, FixedWidthCommand widthCommand,
                                   BulkheadCommand bulkCommand, IEnumerable<int> selectedPanels, ElevationMetadata metadata,
                                   ElevationWrapper elevationWrapper)
        {
            Id = id;
            Panels = panels;

            if (heightCommand != null)
            {
                Height = heightCommand.Height;
                
                if (heightCommand.IsNotInDrawing)
                {
                    IsNotInDrawing = true;
                }

            }
            else
            {
                Height = null;
            }
            
            if (widthCommand != null)
            {
                Width = widthCommand.Width;
                AllowElevationWidthChange = widthCommand.AllowElevationWidthChange;
                
                if (widthCommand.IsNotInDrawing)
                {
                    IsNotInDrawing = true;
                }
                
            }
            else
            {
                Width = null;
            }
            
            if (bulkCommand != null)
            {
                Bulk = bulkCommand.BulkheadHeight;
                Fill = bulkCommand.Fill;
                
                if (bulkCommand.IsNotInDrawing)
                {
                    IsNotInDrawing = true;
                }
            }
            else
            {
                Bulk = null;
            }
            
            SelectedPanels = selectedPanels;
            Metadata = metadata;
            ElevationWrapper = elevationWrapper;
        }
        
        public string Id { get; set; }

        /// <summary>
        /// Neither list is set by the constructor, and ValidateWidth reports an invalid state until
        /// both are assigned. Panel n is read from MetaPanels[n-1]. Verticals is indexed from 0 to
        /// ElevationWrapper.NumberOfPanels, so it needs one more entry than there are panels.
        /// </summary>
        public List<MetaPanel> MetaPanels { get; set; }
        public List<MetaVertical> Verticals { get; set; }

        private bool _isNotInDrawing;
        public bool IsNotInDrawing
        {
            get => _isNotInDrawing;
            set
            {
                _isNotInDrawing = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(IsNotInDrawing), value);
            }
        }

        private bool _canEditWidth;
        public bool CanEditWidth
        {
            get => _canEditWidth;
            set
            {
                _canEditWidth = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(CanEditWidth), value);
            }
        }
        
        private bool _canEditHeight;
        public bool CanEditHeight
        {
            get => _canEditHeight;
            set
            {
                _canEditHeight = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(CanEditHeight), value);
            }
        }
        
        private bool _canEditBulk;
        public bool CanEditBulk
        {
            get => _canEditBulk;
            set
            {
                _canEditBulk = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(CanEditBulk), value);
            }
        }

        private string _widthToolTipText;
        public string WidthToolTipText
        {
            get => _widthToolTipText;
            set
            {
                _widthToolTipText = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(WidthToolTipText), value);
            }
        }
        
        private string _heightToolTipText;
        public string HeightToolTipText
        {
            get => _heightToolTipText;
            set
            {
                _heightToolTipText = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(HeightToolTipText), value);
            }
        }
        
        private string _bulkToolTipText;
        public string BulkToolTipText
        {
            get => _bulkToolTipText;
            set
            {
                _bulkToolTipText = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(BulkToolTipText), value);
            }
        }
        
        /// <summary>
        /// Panel numbers start at 1. ValidateWidth checks each group against SelectedPanels first
        /// and falls back to Panels only when no selected panel lies in that group.
        /// </summary>
        public IEnumerable<int> Panels { get; set; }

        private double? _height;
        public double? Height 
        { 
            get => _height;
            set
            {
                _height = value; 
                RaisePropertyChanged();
                ValidateProperty(nameof(Height), value);
            }
        }

        private double? _width;
        public double? Width
        {
            get => _width;
            set
            {
                _width = value; 
                RaisePropertyChanged();
                ValidateProperty(nameof(Width), value);
            }
        }

        private double? _bulk;
        public double? Bulk
        {
            get => _bulk;
            set
            {
                _bulk = value; 
                RaisePropertyChanged();
                ValidateProperty(nameof(Bulk), value);
            }
        }

        /// <summary>
        /// Unlike the other value setters, this one only notifies and does not call
        /// ValidateProperty.
        /// </summary>
        private PanelInfill _fill;
        public PanelInfill Fill
        {
            get => _fill;
            set
            {
                _fill = value;
                RaisePropertyChanged();
            }
        }

        public bool ConfirmedElevationWidthChange { get; set; }
        /// <summary>
        /// When true, ValidateWidth lets widths overflow the last group of panels, and lets a group
        /// with no non-fixed-width panels pass.
        /// </summary>
        public bool AllowElevationWidthChange { get; set; }
        
        public IEnumerable<int> SelectedPanels { get; set; }
        
        public ElevationMetadata Metadata { get; set; }
        
        public ElevationWrapper ElevationWrapper { get; set; }

        public string NullValue = "";

        /// <summary>
        /// Holds only the outcome of the most recent indexer lookup: a column that validates
        /// cleanly, or any other column name, resets it to null.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Only "Width", "Height" and "Bulk" are validated. An empty validator result counts as
        /// valid, so the indexer returns null for it.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Width")
                {
                    var result = ValidateWidth();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Error = result;
                        return result;
                    }
                }

                if (columnName == "Height")
                {
                    var result = ValidateHeight();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Error = result;
                        return result;
                    }
                }
                
                if (columnName == "Bulk")
                {
                    var result = ValidateBulk();
                    if (!string.IsNullOrEmpty(result))
                    {
                        Error = result;
                        return result;
                    }
                }

                Error = null;
                return null;
            }
        }

        /// <summary>
        /// Splits the verticals into groups bounded by fixed verticals, with the first and last
        /// vertical always closing a group. For each group that holds affected panels, it checks
        /// that the width times the number of affected panels fits in the space left after vertical
        /// profiles and fixed-width panels. The positive-value and profile checks run only after
        /// every group passes.
        /// </summary>
        private string ValidateWidth()
        {
            try
            {
                // Null means no width change; this is tested before the state check, so it passes
                // even without Verticals or MetaPanels.
                if (Width == null)
                {
                    return "";
                }

                if (Verticals == null || MetaPanels == null || Metadata == null)
                {
                    return "The tool tab is in an invalid state.";
                }
                
                var startCenterlineIndex = 0;
                var endCenterlineIndex = 0;
                // Stops once a group reaches the last vertical; with zero panels the loop does not
                // run.
                while (endCenterlineIndex != ElevationWrapper.NumberOfPanels)
                {
                    startCenterlineIndex = endCenterlineIndex;

                    // Calculate ending vertical index of the group
                    for (var nextVerticalIndex = endCenterlineIndex + 1; nextVerticalIndex <= ElevationWrapper.NumberOfPanels; nextVerticalIndex++)
                    {
                        // The last vertical always closes a group, so endCenterlineIndex advances
                        // on every pass. Example: with 4 panels and only vertical 2 fixed, the
                        // groups are verticals 0 to 2 and 2 to 4.
                        if (Verticals[nextVerticalIndex].IsFixed || nextVerticalIndex == ElevationWrapper.NumberOfPanels)
                        {
                            endCenterlineIndex = nextVerticalIndex;
                            break;
                        }
                    }

                    var startVertical = Verticals[startCenterlineIndex];
                    var endVertical = Verticals[endCenterlineIndex];

                    // Calculate sum of verticals profiles
                    double verticalProfileSum = 0;
                    for (var currentVerticalIndex = startCenterlineIndex; currentVerticalIndex <= endCenterlineIndex; currentVerticalIndex++)
                    {
                        var currentVertical = Verticals[currentVerticalIndex];
                        // The two end verticals count half their profile because the group is
                        // measured between centerlines; inner verticals count in full. Example:
                        // end profiles of 50 and 50 with one inner profile of 40 give 25 + 40 + 25
                        // = 90.
                        if (currentVerticalIndex == startCenterlineIndex || currentVerticalIndex == endCenterlineIndex)
                        {
                            verticalProfileSum += currentVertical.Profile / 2;
                        }
                        else
                        {
                            verticalProfileSum += currentVertical.Profile;
                        }
                    }

                    // Calculate sum of fixed width panels and number of not fixed width panels
                    double fixedWidthPanelsSum = 0;
                    var notFixedWidthPanelsNumber = 0;
                    for (var currentPanelIndex = startCenterlineIndex + 1; currentPanelIndex <= endCenterlineIndex; currentPanelIndex++)
                    {
                        // Panel n sits between verticals n-1 and n, so this group holds panel
                        // numbers start+1 through end.
                        var currentPanel = MetaPanels[currentPanelIndex - 1];
                        if (currentPanel.IsFixedWidth)
                        {
                            fixedWidthPanelsSum += currentPanel.Width;
                        }
                        else
                        {
                            notFixedWidthPanelsNumber++;
                        }
                    }

                    var x = startVertical.CenterX;
                    var y = endVertical.CenterX;

                    // Example: centerlines at 0 and 1000, a profile sum of 90 and one fixed-width
                    // panel of 300 leave 1000 - 0 - 90 - 300 = 610.
                    var remainingAvailableWidth = y - x - verticalProfileSum - fixedWidthPanelsSum;

                    if (SelectedPanels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
                    {
                        var notChangedPanels = SelectedPanels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex)
                            .ToList();
                        // When the group has as many selected panels as non-fixed-width panels, it
                        // is skipped without a width check.
                        if (notFixedWidthPanelsNumber == notChangedPanels.Count)
                        {
                            continue;
                        }

                        // Only the last group may overflow into the elevation width, and only when
                        // AllowElevationWidthChange is set. Example: with 610 available, two
                        // selected panels at 400 need 800, so the last group fails unless allowed,
                        // and an inner group always fails.
                        if (endCenterlineIndex == ElevationWrapper.NumberOfPanels)
                        {
                            // Width is multiplied by the number selected in this group.
                            if (Width * notChangedPanels.Count > remainingAvailableWidth && !AllowElevationWidthChange)
                            {
                                return "Selected value will change elevation width.";
                            }
                        }
                        else if (Width * notChangedPanels.Count > remainingAvailableWidth)
                        {
                            return $"The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {startCenterlineIndex} and {endCenterlineIndex}.";
                        }
                    }
                    else if (Panels.Any(x => x <= endCenterlineIndex && x > startCenterlineIndex))
                    {
                        var notChangedPanels = Panels.Where(x => x <= endCenterlineIndex && x > startCenterlineIndex)
                            .ToList();
                        // True only when the group has no non-fixed-width panels; such a group
                        // then passes only if the elevation width may change.
                        if (notFixedWidthPanelsNumber + notChangedPanels.Count == notChangedPanels.Count)
                        {
                            if (!AllowElevationWidthChange)
                            {
                                return $"Panels between center lines {startCenterlineIndex} and {endCenterlineIndex} cannot be of fixed width without affecting elevation width";
                            }
                            
                            continue;
                        }
                        
                        if (endCenterlineIndex == ElevationWrapper.NumberOfPanels)
                        {
                            // Adds the current MetaPanels widths of the covered panels to the
                            // available width before comparing. Example: 610 available, two panels
                            // currently 300 wide and a width of 500 give 1000 > 1210, which is
                            // false, so the group passes.
                            var widthSum = Width * notChangedPanels.Count;

                            double fixedWidthPanelWidthSum = 0;
                            foreach (var panel in notChangedPanels)
                            {
                                fixedWidthPanelWidthSum += MetaPanels[panel - 1].Width;
                            }
                            
                            if (widthSum > remainingAvailableWidth + fixedWidthPanelWidthSum && !AllowElevationWidthChange)
                            {
                                return "Selected value will change elevation width.";
                            }
                        }
                        else if (Width * notChangedPanels.Count > remainingAvailableWidth)
                        {
                            return $"The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {startCenterlineIndex} and {endCenterlineIndex}.";
                        }
                    }
                }

                if (Width <= 0)
                {
                    return "Width must be positive value.";
                }

                // For each selected panel n, sums the full profiles of its bounding verticals n-1
                // and n from Metadata.Verticals, and the width must exceed that sum. Example:
                // profiles of 50 and 40 require a width above 90.
                if (SelectedPanels.Select(panel => Metadata.Verticals[panel - 1].Profile + Metadata.Verticals[panel].Profile).Any(verticalProfilesSum => Width <= verticalProfilesSum))
                {
                    return "Width must be greater than sum of vertical profiles.";
                }

                return "";
            }
            catch (Exception ex)
            {
                // Exceptions, such as an index outside Verticals or a null ElevationWrapper, come
                // back as a message that is shown as a validation error.
                return $"Unexpected Error: {ex.Message}";
            }
        }
        
        /// <summary>
        /// Metadata must be set and a null Height is valid. Otherwise the height must be positive,
        /// no more than ElevationWrapper.OriginalHeight, and at least the sill and head receptor
        /// profiles plus Bulk.
        /// </summary>
        public string ValidateHeight()
        {
            try
            {
                if (Metadata == null)
                {
                    return "The tool tab is in an invalid state";
                }

                if (Height == null)
                {
                    return "";
                }
                
                if (Height <= 0)
                {
                    return "Height must be positive value.";
                }

                // A missing sill or head receptor counts as a profile of zero.
                var sillHeight = Metadata.SillReceptor != null ? Metadata.SillReceptor.Profile : 0;
                var headHeight = Metadata.HeadReceptor != null ? Metadata.HeadReceptor.Profile : 0;
                var profileHeightSum = sillHeight + headHeight;
                
                if (Height.HasValue)
                {
                    if (Height > ElevationWrapper.OriginalHeight)
                    {
                        return "Height can't be greater than the height of the elevation.";
                    }
                    
                    // A null Bulk makes the sum null and the lifted comparison false, so this
                    // check is skipped. Example: sill 50, head 60 and bulk 300 require a height of
                    // at least 410.
                    if (Height < profileHeightSum + Bulk)
                    {
                        return "Height can't be smaller than the containing elements.";
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                return $"Unexpected Error: {ex.Message}";
            }
        }
        
        /// <summary>
        /// Metadata must be set and a null Bulk is valid. Otherwise the bulkhead height must be
        /// zero or more and fit within the elevation's original height once the sill and head
        /// receptor profiles are taken off.
        /// </summary>
        public string ValidateBulk()
        {
            try
            {
                if (Metadata == null)
                {
                    return "The tool tab is in an invalid state";
                }

                if (Bulk == null)
                {
                    return "";
                }
                
                
                var sillHeight = Metadata.SillReceptor != null ? Metadata.SillReceptor.Profile : 0;
                var headHeight = Metadata.HeadReceptor != null ? Metadata.HeadReceptor.Profile : 0;
                var profileHeightSum = sillHeight + headHeight;
                
                if (Bulk < 0 )
                {
                    return "Bulk must be non-negative.";
                }
                
                // Example: an original height of 2400 with receptors of 50 and 60 allows a bulk of
                // at most 2290.
                if (Bulk > ElevationWrapper.OriginalHeight - profileHeightSum)
                {
                    return "Bulk head height with sill and head can't be greater than the height of the elevation.";
                }

                return "";
            }
            catch (Exception ex)
            {
                return $"Unexpected Error: {ex.Message}";
            }
        }
    }
}
