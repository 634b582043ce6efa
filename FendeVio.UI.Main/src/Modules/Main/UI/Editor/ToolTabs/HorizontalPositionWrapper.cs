/*
 * Edits one horizontal command for the UI: it copies the model's values into bindable properties,
 * validates them through IDataErrorInfo, and writes them back with SaveToModel. Validation checks
 * the entered height against the elevation metadata, measured from the point of origin that the
 * selected string names. IsNotInDrawing is the only property that reads and writes the model
 * directly; all other edits stay local until SaveToModel is called.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Core.Metadata;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class HorizontalPositionWrapper : ValidatableBindableBase, IDataErrorInfo
    {
        /// <summary>
        /// PointOfOrigin is compared against these exact strings. Any other value skips the height
        /// and duplicate checks in ValidatePosition.
        /// </summary>
        private const string ORIGIN_BOTTOM_OF_FRAME = "from the bottom of the elevation";
        private const string ORIGIN_TOP_MOST_HORIZONTAL = "above the highest horizontal";
        private string _assemblyId;
        private double _position;
        private int _numberOfEqualHorizontals;
        private IEnumerable<int> _panels;
        private bool _isEqualHorizontal;        
        private bool _continuousHorizontalInterruptsLeftJambs;
        private bool _continuousHorizontalInterruptsRightJambs;

        public HorizontalPositionWrapper(
            HorizontalCommandBase model, string id, 
            double position, string pointOfOrigin, IEnumerable<int> panels,
            ElevationMetadata elevationMetadata, string assemblyId, List<FramingSystemAssembly> horizontalAssemblies)
        {
            Model = model;
            Id = id;
            Position = position;
            PointOfOrigin = pointOfOrigin;
            Panels = panels;
            ElevationMetadata = elevationMetadata;
            AssemblyId = assemblyId;
            HorizontalAssemblies = horizontalAssemblies;            
            // The model stores these flags as nullable values, and null is treated as false.
            // NumberOfEqualHorizontals and IsEqualHorizontal are not set here, so they start as 0
            // and false.
            ContinuousHorizontalInterruptsLeftJambs = model.ContinuousHorizontalInterruptsLeftJamb ?? false;
            ContinuousHorizontalInterruptsRightJambs = model.ContinuousHorizontalInterruptsRightJamb ?? false;
        }

        public List<FramingSystemAssembly> HorizontalAssemblies { get; set; }

        public HorizontalCommandBase Model { get; set; }

        /// <summary>
        /// The setter writes straight to the model and raises the change itself, because there is
        /// no backing field for SetProperty to compare.
        /// </summary>
        public bool IsNotInDrawing { get => Model.IsNotInDrawing; set { Model.IsNotInDrawing = value; RaisePropertyChanged(); } }

        public string AssemblyId { get => _assemblyId; set { SetProperty(ref _assemblyId, value); ValidateProperty(nameof(AssemblyId), value); } }

        public string Id { get; set; }

        public double Position { get => _position; set { SetProperty(ref _position, value); ValidateProperty(nameof(Position), value); } }

        public int NumberOfEqualHorizontals { get => _numberOfEqualHorizontals; set { SetProperty(ref _numberOfEqualHorizontals, value); ValidateProperty(nameof(NumberOfEqualHorizontals), value); } }

        public string PointOfOrigin { get; set; }

        public IEnumerable<int> Panels { get => _panels; set => SetProperty(ref _panels, value); }

        public ElevationMetadata ElevationMetadata { get; set; }

        public string Error { get; set; }

        public bool IsEqualHorizontal
        {
            get => _isEqualHorizontal; set => SetProperty(ref _isEqualHorizontal, value);
        }

        public bool ContinuousHorizontalInterruptsLeftJambs { get => _continuousHorizontalInterruptsLeftJambs; set => SetProperty(ref _continuousHorizontalInterruptsLeftJambs, value); }

        public bool ContinuousHorizontalInterruptsRightJambs { get => _continuousHorizontalInterruptsRightJambs; set => SetProperty(ref _continuousHorizontalInterruptsRightJambs, value); }

        /// <summary>
        /// The two type checks run independently, so a model matching both types gets both updates.
        /// The jamb flags are written only for continuous commands, which leaves a non-continuous
        /// model's stored flags unchanged.
        /// </summary>
        public void SaveToModel()
        {
            Model.Panels = Panels;
            if (Model is SpacedHorizontalCommand spacedHCommand)
            {
                spacedHCommand.Count = NumberOfEqualHorizontals;
            }

            if (Model is HorizontalCommand hCommand)
            {
                hCommand.Y = Position;

                if (Model.IsContinuous)
                {
                    hCommand.ContinuousHorizontalInterruptsLeftJamb = ContinuousHorizontalInterruptsLeftJambs;
                    hCommand.ContinuousHorizontalInterruptsRightJamb = ContinuousHorizontalInterruptsRightJambs;
                }
            }
            Model.AssemblyId = AssemblyId;
        }

        /// <summary>
        /// Runs only while the horizontal is in the drawing. Position and AssemblyId share the
        /// position check, which is skipped for equal horizontals. NumberOfEqualHorizontals must be
        /// at least 1 when IsEqualHorizontal is set. Each call also overwrites Error, so Error
        /// reflects the most recently queried column.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (IsNotInDrawing == false)
                {
                    if (columnName == nameof(this.Position) || columnName == nameof(this.AssemblyId))
                    {
                        if (IsEqualHorizontal == false)
                        {
                            string val = ValidatePosition();
                            if (string.IsNullOrEmpty(val) == false)
                            {
                                Error = val;
                                return val;
                            }
                        }
                    }

                    if (columnName == nameof(this.NumberOfEqualHorizontals) && (IsEqualHorizontal && NumberOfEqualHorizontals <= 0))
                    {
                        Error = "Number of horizontals must be greater than zero.";
                        return Error;
                    }
                }
                Error = null;
                return null;                
            }
        }

        /// <summary>
        /// Returns an empty string when the position is valid, and the indexer treats that the same
        /// as null. A null Panels means the check covers every panel; otherwise only the panels
        /// whose numbers are listed are checked.
        /// </summary>
        public string ValidatePosition()
        {
            if (Position <= 0d)
            {
                return "Height must be greater than zero.";
            }

            double effectivePosition = this.Position;
            double originY = 0d;

            List<MetaPanel> effectivePanels = new List<MetaPanel>();

            if (Panels == null)
            {
                effectivePanels = ElevationMetadata.Panels
                    .ToList();
            }

            else
            {
                effectivePanels = ElevationMetadata.Panels
                    .Where(mp => this.Panels.Contains(mp.Number)).ToList();
            }

            if (PointOfOrigin == ORIGIN_TOP_MOST_HORIZONTAL)
            {
                foreach (var panel in effectivePanels)
                {
                    // Takes the second-to-last horizontal as the top one, which needs at least two
                    // horizontals in each panel. Example: top Y 2000, Position 500 and FrameHeight
                    // 2400 give 2500 > 2400, so an error is returned.
                    var topMostHorizontal = panel.Horizontals[panel.Horizontals.Count - 2];

                    if (topMostHorizontal.Y + effectivePosition > ElevationMetadata.FrameHeight)
                    {
                        return $"Horizonal can't be placed higher than height of the elevation";
                    }

                    originY = System.Math.Max(topMostHorizontal.Y + topMostHorizontal.Profile, originY);
                }
            }

            else if (PointOfOrigin == ORIGIN_BOTTOM_OF_FRAME)
            {
                foreach (var panel in effectivePanels)
                {
                    // originY starts at 0 and only takes smaller values, so it stays 0 unless some
                    // panel has a negative Y.
                    originY = System.Math.Min(panel.Y, originY);

                    if (originY + effectivePosition > ElevationMetadata.FrameHeight)
                    {
                        return $"Horizonal can't be placed higher than height of the elevation";
                    }

                    // A horizontal counts as a duplicate only when its Y exactly equals the target
                    // height and it is not a door header. The check applies only to new
                    // horizontals (Id null), so editing an existing one never clashes with itself.
                    if (panel.Horizontals.FirstOrDefault(h => h.Y == originY + effectivePosition 
                    && h.IsDoorHeader == false) != null
                    && Id == null)
                    {
                        return $"Horizontal already exists at that position in the panel";
                    }
                }
            }
            return "";
        }
    }
}
