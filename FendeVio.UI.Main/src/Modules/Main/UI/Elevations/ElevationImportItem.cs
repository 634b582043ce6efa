/*
 * Holds one editable row of an elevation import as a Prism BindableBase, where some display
 * properties are computed from others and each backing setter also raises change notifications for
 * the computed ones. Status follows FramingSystemId, FinishCellDisplay follows FinishId and
 * FinishName, and the two derived labor properties follow both labor fields. Auto-properties such
 * as Mark, Quantity, Height, Width and NumberOfPanels raise no notifications, so later changes
 * made to them in code are not pushed to bindings.
 */
using System.ComponentModel;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class ElevationImportItem : BindableBase
    {
        private string _framingSystemId;
        private string _framingSystemDescription;
        private string _finishId;
        private string _finishName;
        private string _laborConfigurationName;
        private string _laborRulesetId;

        public ElevationImportItem()
        {
        }

        public Models.ElevationTypesEnum ElevationType { get; set; }

        public string FramingSystemId
        {
            get { return _framingSystemId; }
            set
            {
                SetProperty(ref _framingSystemId, value);
                // Status is computed from this field, so it is announced here; this extra event
                // fires even when SetProperty found the value unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public string FramingSystemDescription
        {
            get { return _framingSystemDescription; }
            set { SetProperty(ref _framingSystemDescription, value); }
        }

        public string Mark { get; set; } = string.Empty;

        public int Quantity { get; set; } = 1;

        public double? Height { get; set; }

        public double? Width { get; set; }

        public string FinishId
        {
            get { return _finishId; }
            set
            {
                SetProperty(ref _finishId, value);
                // FinishCellDisplay reads both finish fields, so each finish setter announces it.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FinishCellDisplay)));
            }
        }

        public string FinishName
        {
            get { return _finishName; }
            set
            {
                SetProperty(ref _finishName, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FinishCellDisplay)));
            }
        }

        /// <summary>
        /// A set FinishId shows its name, or the id itself when no name is known; a null or empty
        /// id shows "Job Default" whatever FinishName holds. Example: FinishId "F1" with FinishName
        /// null gives "F1".
        /// </summary>
        public string FinishCellDisplay =>
            !string.IsNullOrEmpty(FinishId) ? (FinishName ?? FinishId) : "Job Default";

        public string LaborConfigurationName
        {
            get { return _laborConfigurationName; }
            set
            {
                SetProperty(ref _laborConfigurationName, value);
                RaiseLaborDisplayProperties();
            }
        }

        public string LaborRulesetId
        {
            get { return _laborRulesetId; }
            set
            {
                SetProperty(ref _laborRulesetId, value);
                RaiseLaborDisplayProperties();
            }
        }

        /// <summary>
        /// Missing is judged only by the ruleset id, while LaborCellDisplay uses only the name, so
        /// a name without an id shows that name yet still counts as missing.
        /// </summary>
        public bool IsLaborMissing => string.IsNullOrEmpty(LaborRulesetId);

        public string LaborCellDisplay =>
            !string.IsNullOrEmpty(LaborConfigurationName) ? LaborConfigurationName : "(not assigned)";

        /// <summary>
        /// Called from both labor setters, it announces both derived labor properties at once.
        /// </summary>
        private void RaiseLaborDisplayProperties()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLaborMissing)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(LaborCellDisplay)));
        }

        public ShapeOpening? ShapeExchangeObject { get; set; }

        public int NumberOfPanels { get; set; } = 1;

        /// <summary>
        /// Only FramingSystemId decides readiness: null or empty gives "Needs Framing System",
        /// anything else "Ready".
        /// </summary>
        public string Status
        {
            get { return string.IsNullOrEmpty(FramingSystemId) ? "Needs Framing System" : "Ready"; }
        }
    }
}
