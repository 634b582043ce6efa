using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using LaborConfiguration = FendeVio.Models.LaborRuleset;
using LaborConfigurationLineItem = FendeVio.Models.LaborRule;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Editable view of a LaborConfiguration; it holds copies of the model's line items, so edits
    /// reach the model only through ToModel.
    /// </summary>
    public class LaborConfigurationViewModel : BindableBase
    {
        // USD is the default currency, so if we aren't told otherwise, we default to this currency.
        private const string USD_CURRENCY_CODE = "USD";

        /// <summary>
        /// A new configuration starts in USD; IsMetric stays false and LineItems empty.
        /// </summary>
        public LaborConfigurationViewModel()
        {
            CurrencyCode = USD_CURRENCY_CODE;
        }

        /// <summary>
        /// Loads every field from the model; the ruleset model carries no currency, so CurrencyCode is
        /// USD.
        /// </summary>
        public LaborConfigurationViewModel(LaborConfiguration model)
        {
            FromModel(model);
        }

        private string _id;
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _datasetId;
        public string DatasetId
        {
            get => _datasetId;
            set => SetProperty(ref _datasetId, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isMetric;
        public bool IsMetric
        {
            get => _isMetric;
            set => SetProperty(ref _isMetric, value);
        }

        private string _currencyCode;
        public string CurrencyCode
        {
            get => _currencyCode;
            set => SetProperty(ref _currencyCode, value);
        }

        /// <summary>
        /// Initialized here so FromModel can Clear and AddRange without a null check.
        /// </summary>
        private ObservableCollection<LaborConfigurationLineItem> _lineItems = new ObservableCollection<LaborConfigurationLineItem>();

        public ObservableCollection<LaborConfigurationLineItem> LineItems
        {
            get => _lineItems;
            set => SetProperty(ref _lineItems, value);
        }

        // DelegateCommands
        private DelegateCommand<LaborConfigurationLineItem> _deleteLineItemCommand;
        public DelegateCommand<LaborConfigurationLineItem> DeleteLineItemCommand => 
            _deleteLineItemCommand ?? (_deleteLineItemCommand = new DelegateCommand<LaborConfigurationLineItem>(DeleteLineItem));

        private void DeleteLineItem(LaborConfigurationLineItem lineItem)
        {
            LineItems.Remove(lineItem);
        }

        /// <summary>
        /// Builds a detached model; line items are deep copies, so later grid edits do not change
        /// the returned model. The ruleset model carries no currency.
        /// </summary>
        public LaborConfiguration ToModel()
        {
            var model = new LaborConfiguration(Id, DatasetId, Name)
            {
                Id = Id,
                DatasetId = DatasetId,
                Name = Name,
                IsMetric = IsMetric,
                // Clone the items to be safe.
                LineItems = LineItems.Select(x => x.DeepCopy()).ToList()
            };

            return model;
        }

        public void FromModel(LaborConfiguration model)
        {
            Id = model.Id;
            DatasetId = model.DatasetId;
            Name = model.Name;
            CurrencyCode = USD_CURRENCY_CODE;
            IsMetric = model.IsMetric;

            // Clone the items to be safe.
            LineItems.Clear();
            // Clear first so reloading from another model replaces the items instead of appending
            // to them.
            LineItems.AddRange(model.LineItems.Select(x => x.DeepCopy()));
        }
    }
}
