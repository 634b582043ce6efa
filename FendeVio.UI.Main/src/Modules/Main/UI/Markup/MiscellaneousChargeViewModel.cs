/*
 * Editable view of a MiscellaneousCharge: a name, a price and a rate applied on top of the price.
 * FromModel copies values in through the setters and ToModel builds a new model. Total is computed
 * on demand and re-announced whenever Price or Rate changes. LineTotal is a separate string that
 * nothing here computes.
 */
using FendeVio.Models;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Markup
{
    public class MiscellaneousChargeViewModel : BindableBase
    {
        private string _name;

        private decimal _price;

        private decimal _rate;

        /// <summary>
        /// Starts empty and is set only from outside. ToModel leaves it out.
        /// </summary>
        private string _lineTotal = "";

        public MiscellaneousChargeViewModel()
        {
        }

        public MiscellaneousChargeViewModel(MiscellaneousCharge miscCharge)
        {
            FromModel(miscCharge);
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, "Name");
                RaisePropertyChanged("Name");
            }
        }

        public decimal Price
        {
            get
            {
                return _price;
            }
            set
            {
                SetProperty(ref _price, value, "Price");
                RaisePropertyChanged("Price");
                // Total has no backing field, so its change is raised by hand from both inputs.
                RaisePropertyChanged("Total");
            }
        }

        public decimal Rate
        {
            get
            {
                return _rate;
            }
            set
            {
                SetProperty(ref _rate, value, "Rate");
                RaisePropertyChanged("Rate");
                RaisePropertyChanged("Total");
            }
        }

        /// <summary>
        /// Rate acts as a fraction of the price: Price 200 with Rate 0.15 gives 200 + 30 = 230. A
        /// Rate of 0 gives the bare price.
        /// </summary>
        public decimal Total => Price + (Price * Rate);

        public string LineTotal
        {
            get
            {
                return _lineTotal;
            }
            set
            {
                SetProperty(ref _lineTotal, value, "LineTotal");
            }
        }

        public void FromModel(MiscellaneousCharge miscCharge)
        {
            Name = miscCharge.Name;
            Price = miscCharge.Price;
            Rate = miscCharge.Rate;
        }

        /// <summary>
        /// Only the three inputs are saved; Total can be recomputed from them.
        /// </summary>
        public MiscellaneousCharge ToModel()
        {
            return new MiscellaneousCharge
            {
                Name = Name,
                Price = Price,
                Rate = Rate
            };
        }
    }
}
