/*
 * Wraps a StockListItem for binding and validation, reading and writing most values straight
 * through to the model. Only PartNumber, StockNumber and Description raise change notification and
 * run validation when set. The other setters change the model silently, and Drop, Waste, Length,
 * Used, Yield and the counts are read-only. State and Quantity live only on the wrapper.
 */
using FluentValidation;
using Prism.Mvvm;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.UI.CutList;

public class StockItemWrapper : ValidatableBindableBase
{
    /// <summary>
    /// These two are stored on the wrapper, not the model. They start as "Unmodified" and 1, and
    /// nothing in this class changes them.
    /// </summary>
    public string State { get; set; } = "Unmodified";
    public int Quantity { get; set; } = 1;

    public StockItemWrapper(StockListItem model)
    {
        Model = model;
    }

    /// <summary>
    /// Every accessor reads through Model, so it must be non-null before any property is used.
    /// </summary>
    public StockListItem Model { get; set; }

    public string Id
    {
        get => Model.Id;
        set => Model.Id = value;
    }

    public string PartNumber
    {
        get => Model.PartNumber;
        set
        {
            // The model is written before notifying, so listeners that read PartNumber get the new
            // value. Validation then runs against that same value.
            Model.PartNumber = value;
            RaisePropertyChanged(nameof(PartNumber));
            ValidateProperty(nameof(PartNumber), value);
        }
    }

    public int StockNumber
    {
        get => Model.StockNumber;
        set
        {
            Model.StockNumber = value;
            RaisePropertyChanged(nameof(StockNumber));
            ValidateProperty(nameof(StockNumber), value);
        }
    }

    public string Description
    {
        get => Model.Description;
        set
        {
            Model.Description = value;
            RaisePropertyChanged(nameof(Description));
            ValidateProperty(nameof(Description), value);
        }
    }

    public double Drop => Model.Drop;

    public double Waste => Model.Waste;

    public double Length => Model.Length;

    /// <summary>
    /// This setter and the ones below raise no PropertyChanged, so bound controls do not refresh
    /// from them alone.
    /// </summary>
    public bool IsInventoryItem
    {
        get => Model.IsInventoryItem;
        set => Model.IsInventoryItem = value;
    }

    public double Used => Model.Used;

    /// <summary>
    /// Cuts and PiecesCount are the current counts of the model's Cuts and Pieces collections.
    /// </summary>
    public int Cuts => Model.Cuts.Count;

    public int PiecesCount => Model.Pieces.Count;

    public string CutPieces => Model.CutPieces;

    public double Yield => Model.Yield;

    public bool IsAddedByUser
    {
        get => Model.IsAddedByUser;
        set => Model.IsAddedByUser = value;
    }

    public bool IsModified
    {
        get => Model.IsModified;
        set => Model.IsModified = value;
    }

    public string FinishName
    {
        get => Model.FinishName;
        set => Model.FinishName = value;
    }

    public string FinishId
    {
        get => Model.FinishId;
        set => Model.FinishId = value;
    }

    public int StockNumberOf
    {
        get => Model.StockNumberOf;
        set => Model.StockNumberOf = value;
    }

    public double Weight
    {
        get => Model.Weight;
        set => Model.Weight = value;
    }

    public decimal Cost
    {
        get => Model.Cost;
        set => Model.Cost = value;
    }

    public float Multiplier
    {
        get => Model.Multiplier;
        set => Model.Multiplier = value;
    }

    public StockItemWrapper DeepCopy()
    {
        // MemberwiseClone copies fields only. The copy shares the same Model instance, so edits
        // through either wrapper change the same item, while State and Quantity are copied as
        // values.
        return (StockItemWrapper)this.MemberwiseClone();
    }
}
