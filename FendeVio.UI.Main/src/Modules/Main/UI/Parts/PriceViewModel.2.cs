/*
 * Holds one finish's price for editing. Price is nullable, so a finish can have no value, and the
 * init-only properties are set once when the object is created.
 */
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PriceViewModel : ValidatableBindableBase
    {
        private Finish _finish;
        private decimal? _price;
        private string _partNumber;

        public Finish Finish
        {
            get { return this._finish; }
            set { SetProperty(ref _finish, value); }
        }

        public decimal? Price
        {
            get { return this._price; }
            set { SetProperty(ref _price, value); }
        }

        public string PartNumber
        {
            get { return this._partNumber; }
            set { SetProperty(ref _partNumber, value); }
        }

        /// <summary>
        /// The field is assigned directly, so no change notice is raised for the initial finish.
        /// </summary>
        public PriceViewModel(Finish finish) => this._finish = finish;

        public bool IsPriceDerived { get; init; }
        public PartFinish KeptRow { get; init; }
        public string DerivedToolTip { get; init; }
    }
}
