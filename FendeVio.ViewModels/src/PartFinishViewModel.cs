/*
 * Stores one finish's price as a per-unit value and exposes it both per unit and per package. The
 * package price is the unit price times PackageQuantity, where 0 or less counts as 1. The two
 * price setters share one field and raise change notices for each other.
 */
using GalaSoft.MvvmLight;
using FendeVio.Entities;

namespace FendeVio.ViewModels
{
    public class PartFinishViewModel : ViewModelBase
    {
        private int _index = -1;
        private int _packageQuantity = 0;
        private decimal? _unitPrice = null;
        private string _name;
        private bool _isSupported = false;

        public PartFinishViewModel()
        {
        }

        public PartFinishViewModel(PartFinish f, string finishName)
        {
            Name = finishName;
            Index = f.Index;
            UnitPrice = f.UnitPrice;
        }

        public int Index
        {
            get => _index;
            set => Set(() => Index, ref _index, value);
        }

        public int PackageQuantity
        {
            get => _packageQuantity;
            set
            {
                // Reading the package price before the quantity changes keeps that price fixed and
                // rescales the unit price instead. For example, unit 2 at quantity 5 gives package
                // 10, and moving to quantity 10 makes the unit price 1.
                var unitPrice = PackagePrice;
                _packageQuantity = value;
                RaisePropertyChanged("PackageQuantity");
                PackagePrice = unitPrice;
            }
        }

        public decimal? PackagePrice
        {
            get => _unitPrice * (PackageQuantity > 0 ? PackageQuantity : 1);
            set
            {
                // Division may not be exact: package 10 at quantity 3 stores unit
                // 3.3333333333333333333333333333, which reads back as package
                // 9.9999999999999999999999999999.
                Set(() => PackagePrice, ref _unitPrice, value == null ? null : value / (PackageQuantity > 0 ? PackageQuantity : 1));
                RaisePropertyChanged("UnitPrice");
            }
        }

        public decimal? UnitPrice
        {
            get => _unitPrice;
            set
            {
                Set(() => UnitPrice, ref _unitPrice, value);
                RaisePropertyChanged("PackagePrice");
            }
        }

        public string Name
        {
            get => _name;
            set => Set(() => Name, ref _name, value);
        }

        public bool IsSupported
        {
            get => _isSupported;
            set => Set(() => IsSupported, ref _isSupported, value);
        }

        public PartFinish ToModel() => new PartFinish { Index = Index, UnitPrice = UnitPrice, FinishName = Name };
    }
}
