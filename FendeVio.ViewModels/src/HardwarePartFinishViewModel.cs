/*
 * Holds one finish option of a hardware part, with a price that can be read or written per unit or
 * per package. Only the unit price is stored. PackagePrice multiplies it by PackageQuantity, and
 * writing PackagePrice divides back, with a quantity of zero or less counted as 1. Each price
 * setter also raises the change notice for the other price.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using FendeVio.Entities;

namespace FendeVio.ViewModels
{
    public class HardwarePartFinishViewModel : ViewModelBase
    {
        private int _packageQuantity;
        /// <summary>
        /// Stays -1 until a constructor or the setter assigns an index.
        /// </summary>
        private int _index = -1;

        private decimal? _unitPrice;
        private string _name;
        private bool _isSupported;

        public HardwarePartFinishViewModel()
        {
        }

        public HardwarePartFinishViewModel(HardwarePartFinish f, string finishName)
        {
            Name = finishName;
            Index = f.Index;
            UnitPrice = f.UnitPrice;
        }

        public int Index
        {
            get { return _index; }
            set { Set(() => Index, ref _index, value); }
        }

        public int PackageQuantity
        {
            get { return _packageQuantity; }
            set
            {
                // The package price is read before the quantity changes and written back after it,
                // so the package price is kept and the unit price is rescaled. For example, unit 2
                // at quantity 5 gives package 10, and raising the quantity to 10 sets unit to 1. A
                // null unit price stays null.
                var oldPackage = PackagePrice;

                _packageQuantity = value;
                RaisePropertyChanged(nameof(PackageQuantity));

                PackagePrice = oldPackage;
            }
        }

        public decimal? PackagePrice
        {
            get
            {
                return _unitPrice * (PackageQuantity > 0 ? PackageQuantity : 1);
            }
            set
            {
                Set(() => PackagePrice, ref _unitPrice, value / (PackageQuantity > 0 ? PackageQuantity : 1));
                RaisePropertyChanged(nameof(UnitPrice));
            }
        }

        public decimal? UnitPrice
        {
            get { return _unitPrice; }
            set
            {
                Set(() => UnitPrice, ref _unitPrice, value);
                RaisePropertyChanged(nameof(PackagePrice));
            }
        }

        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }

        public bool IsSupported
        {
            get { return _isSupported; }
            set { Set(() => IsSupported, ref _isSupported, value); }
        }

        public HardwarePartFinish ToModel()
        {
            // Only Index and UnitPrice go into the model; the name, the quantity and IsSupported
            // are dropped.
            return new HardwarePartFinish { Index = this.Index, UnitPrice = this.UnitPrice };
        }
    }
}
