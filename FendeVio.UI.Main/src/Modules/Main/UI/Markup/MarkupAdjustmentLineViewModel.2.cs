using Prism.Mvvm;
using FendeVio.CommonModels;

namespace FendeVio.Modules.Main.UI.Markup
{
    /// <summary>
    /// Editor view-model for a single named dollar line inside a markup section.
    /// The category is supplied by the caller on conversion.
    /// </summary>
    public class MarkupAdjustmentLineViewModel : BindableBase
    {
        private decimal _amount;
        private string _name = "";
        private string _lineTotal = "";

        public MarkupAdjustmentLineViewModel()
        {
        }

        /// <summary>
        /// Uses the property setters, so change events are raised while the object is being built.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the line total text
        /// </summary>
        public string LineTotal
        {
            get { return this._lineTotal; }
            set { SetProperty(ref _lineTotal, value); }
        }

        /// <summary>
        /// Builds a new model each time. LineTotal is dropped, and the category passed in is used
        /// as given, with no check.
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
