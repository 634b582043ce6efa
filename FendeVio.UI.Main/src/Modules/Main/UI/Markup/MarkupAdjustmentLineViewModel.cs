/*
 * Bindable editing row for one markup adjustment: the model constructor copies name and amount in
 * through the property setters, each setter raises change notification through SetProperty, and
 * ToModel builds a new model from the row.
 */
using Prism.Mvvm;
using FendeVio.CommonModels;

namespace FendeVio.Modules.Main.UI.Markup
{
    public class MarkupAdjustmentLineViewModel : BindableBase
    {
        private decimal _amount;
        private string _name = "";
        private string _lineTotal = "";

        public MarkupAdjustmentLineViewModel()
        {
        }

        public MarkupAdjustmentLineViewModel(MarkupAdjustmentLine line)
        {
            Name = line.Name;
            Amount = line.Amount;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public decimal Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public string LineTotal
        {
            get => _lineTotal;
            set => SetProperty(ref _lineTotal, value);
        }

        /// <summary>
        /// The row holds no category, so the caller supplies it; LineTotal is display-only and is
        /// not written into the model.
        /// </summary>
        public MarkupAdjustmentLine ToModel(MarkupAdjustmentCategory category)
        {
            return new MarkupAdjustmentLine
            {
                Name = Name,
                Amount = Amount,
                Category = category
            };
        }
    }
}
