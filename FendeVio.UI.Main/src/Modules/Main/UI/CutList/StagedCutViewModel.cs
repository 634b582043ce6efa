/*
 * Holds one pending cut from the add-cuts screen: its part, quantity, length, elevation and an
 * optional label. It also exposes read-only display values taken from Part and Elevation.
 * ToCutListItemViewModel turns it into a new CutListItemViewModel for the cut list.
 */
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class StagedCutViewModel : BindableBase
    {
        private Part _part;
        public Part Part
        {
            get => _part;
            set
            {
                // DisplayPartNumber and Description read through Part and have no fields of their
                // own, so this setter raises their change notices.
                SetProperty(ref _part, value);

                // Raise property-changed for other properties that depend on Part
                RaisePropertyChanged(nameof(DisplayPartNumber));
                RaisePropertyChanged(nameof(Description));
            }
        }
        /// <summary>
        /// These are null while Part is null.
        /// </summary>
        public string DisplayPartNumber => Part?.DisplayPartNumber;
        public string Description => Part?.Description;

        private int _quantity;
        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        private double _length;
        public double Length
        {
            get => _length;
            set => SetProperty(ref _length, value);
        }

        private Elevation _elevation;
        public Elevation Elevation
        {
            get => _elevation;
            set
            {
                SetProperty(ref _elevation, value);
                RaisePropertyChanged(nameof(ElevationCode));
                RaisePropertyChanged(nameof(ElevationId));
            }
        }
        public string ElevationCode => Elevation?.Code;
        public string ElevationId => Elevation?.Id;

        private string _label;
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        /// <summary>
        /// Fields are set directly, so construction raises no change notices.
        /// </summary>
        public StagedCutViewModel(Part part, int quantity, double length, Elevation elevation)
        {
            _part = part;
            _quantity = quantity;
            _length = length;
            _elevation = elevation;
        }

        public CutListItemViewModel ToCutListItemViewModel()
        {
            var viewModel = new CutListItemViewModel
            {
                Part = this.Part,
                Quantity = this.Quantity,
                Length = this.Length,
                ElevationId = this.ElevationId ?? string.Empty,
                State = CutListItemState.New
            };

            // A null or empty label is not copied, so the item keeps its own default label.
            if (!string.IsNullOrEmpty(this.Label))
            {
                viewModel.Label = this.Label;
            }
            
            return viewModel;
        }
    }
}
