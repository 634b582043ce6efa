/*
 * Editable wrapper around a LaborRuleset. FromModel loads the scalar fields and line items, the
 * grid edits LineItems, and ToModel builds a new LaborRuleset from the current state. Line items
 * pass through DeepCopy in both directions.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Labor;

public class LaborRulesetViewModel : BindableBase
{
    /// <summary>
    /// Leaves Id, DatasetId and Name null and LineItems empty.
    /// </summary>
    public LaborRulesetViewModel() { }

    public LaborRulesetViewModel(LaborRuleset model)
    {
        FromModel(model);
    }

    private string? _id;
    private string? _datasetId;
    private string? _name;
    private bool _isMetric;
    private ObservableCollection<LaborRule> _lineItems = new();
    private DelegateCommand<LaborRule>? _deleteLineItemCommand;

    public string? Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }

    public string? DatasetId
    {
        get => _datasetId;
        set => SetProperty(ref _datasetId, value);
    }

    public string? Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public bool IsMetric
    {
        get => _isMetric;
        set => SetProperty(ref _isMetric, value);
    }

    /// <summary>
    /// Replacing the collection raises a change, but FromModel refills the existing instance
    /// instead, so bindings stay attached to the same collection.
    /// </summary>
    public ObservableCollection<LaborRule> LineItems
    {
        get => _lineItems;
        set => SetProperty(ref _lineItems, value);
    }

    public DelegateCommand<LaborRule> DeleteLineItemCommand =>
        _deleteLineItemCommand ??= new DelegateCommand<LaborRule>(DeleteLineItem);

    /// <summary>
    /// Removing an item that is not in the list does nothing.
    /// </summary>
    private void DeleteLineItem(LaborRule lineItem)
    {
        LineItems.Remove(lineItem);
    }

    public LaborRuleset ToModel()
    {
        // LineItems is materialised here, so the model holds its own copies.
        return new LaborRuleset(Id, DatasetId, Name)
        {
            IsMetric = IsMetric,
            LineItems = LineItems.Select(x => x.DeepCopy()).ToList()
        };
    }

    public void FromModel(LaborRuleset model)
    {
        Id = model.Id;
        DatasetId = model.DatasetId;
        Name = model.Name;
        IsMetric = model.IsMetric;

        LineItems.Clear();
        LineItems.AddRange(model.LineItems.Select(x => x.DeepCopy()));
    }
}
