/*
 * Holds one finish's price for a part row and tells its owning PartsPickerDataRow when a typed
 * price changes, so that prices derived from it can be recomputed. Derived prices are written back
 * through SetDisplayPrice, which suppresses that callback so a refresh does not trigger another.
 * ToModel and FromModel convert to and from the PartFinish model.
 */
using System.ComponentModel;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// One finish price cell of a parts picker row.
    /// </summary>
    public class PartFinishDataRow : INotifyPropertyChanged
    {
        private decimal? _price;
        /// <summary>
        /// True only while SetDisplayPrice runs; the Price setter reads it to skip the owner
        /// refresh.
        /// </summary>
        private bool _settingDisplayPrice;

        public event PropertyChangedEventHandler? PropertyChanged;

        public PartFinishDataRow(string partId, string finishId)
        {
            PartId = partId;
            FinishId = finishId;
        }

        public PartFinishDataRow(PartFinish pf, string partId)
        {
            // FinishId gets a non-null value before FromModel overwrites it. Owner is still null
            // at this point, so setting Price here refreshes nothing.
            FinishId = string.Empty;
            FromModel(pf);
            PartId = partId;
        }

        public string FinishId { get; set; }

        public string PartId { get; set; }

        public string? Id { get; set; }

        public string? PartNumber { get; set; }

        public bool IsPriceDerived { get; set; }

        public string? PriceSourceFinishId { get; set; }

        public decimal PriceMultiplier { get; set; } = 1m;

        public PartsPickerDataRow? Owner { get; set; }

        public decimal? Price
        {
            get => _price;
            set
            {
                // Equal values return early, so setting the same price again raises no event and
                // no refresh.
                if (_price == value)
                {
                    return;
                }

                _price = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Price"));

                if (!_settingDisplayPrice && !IsPriceDerived)
                {
                    Owner?.RefreshDerivedPrices();
                }
            }
        }

        /// <summary>
        /// Sets the shown price without triggering a refresh of derived prices.
        /// </summary>
        public void SetDisplayPrice(decimal? price)
        {
            _settingDisplayPrice = true;
            try
            {
                Price = price;
            }
            finally
            {
                // The finally block resets the flag even if a change handler throws, so later
                // typed edits still refresh.
                _settingDisplayPrice = false;
            }
        }

        public PartFinish ToModel()
        {
            // Only FinishId, Price and PartNumber are carried into the model; the derived-price
            // settings stay on the row.
            return new PartFinish(FinishId)
            {
                Price = Price,
                PartNumber = PartNumber,
            };
        }

        public void FromModel(PartFinish pf)
        {
            FinishId = pf.FinishId ?? string.Empty;
            Price = pf.Price;
            PartNumber = pf.PartNumber;
        }
    }
}
