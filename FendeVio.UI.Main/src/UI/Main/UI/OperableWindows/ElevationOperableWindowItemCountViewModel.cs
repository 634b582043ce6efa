/*
 * Bindable row pairing an elevation's name and id with a quantity. Each property raises a change
 * notification through SetProperty only when its value actually changes.
 */
using Prism.Mvvm;

namespace FendeVio.UI.Main.UI.OperableWindows
{
    public class ElevationOperableWindowItemCountViewModel : BindableBase
    {
        public ElevationOperableWindowItemCountViewModel(string elevationName, string elevationId, double quantity)
        {
            ElevationName = elevationName;
            ElevationId = elevationId;
            Quantity = quantity;
        }

        private string _elevationName;
        public string ElevationName
        {
            get { return _elevationName; }
            set { SetProperty(ref _elevationName, value); }
        }

        private string _elevationId;
        public string ElevationId
        {
            get { return _elevationId; }
            set { SetProperty(ref _elevationId, value); }
        }

        /// <summary>
        /// Quantity is a double, so fractional counts can be held.
        /// </summary>
        private double _quantity;
        public double Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }
    }
}
