using System;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Settings;

/// <summary>
/// Editable copy of TeamWbpSettings; edits stay here until ToModel builds a new model.
/// </summary>
public class TeamWbpSettingsViewModel : BindableBase
{
    /// <summary>
    /// Provides a view model for team settings, wrapping a model and exposing its properties.
    /// </summary>
    public TeamWbpSettingsViewModel(TeamWbpSettings ts)
    {
        FromModel(ts);
    }

    /// <summary>
    /// Updates the view model's properties to match the values from the provided model.
    /// </summary>
    private void FromModel(TeamWbpSettings ts)
    {
        SawBladeThickness = ts.SawBladeThickness;
        LengthAddForRakedCuts = ts.LengthAddForRakedCuts;
        LengthAddForArchedCuts = ts.LengthAddForArchedCuts;
        DatasetId = ts.DatasetId;
        Id = ts.Id;
        CutOrder = ts.CutOrder;
        HandingConvention = ts.HandingConvention;
    }

    /// <summary>
    /// Converts the view model back to a <see cref="TeamWbpSettings"/> instance.
    /// </summary>
    public TeamWbpSettings ToModel()
    {
        // DatasetId only comes from the model the view model was built from, so a model without
        // one cannot be saved back.
        if (DatasetId == null)
        {
            throw new ArgumentNullException("Dataset Id cannot be null when updating Team WBP Settings.");
        }

        // The new model carries the same Id, so it stands for the same stored record.
        return new TeamWbpSettings(DatasetId, SawBladeThickness)
        {
            Id = Id,
            LengthAddForArchedCuts = LengthAddForArchedCuts,
            LengthAddForRakedCuts = LengthAddForRakedCuts,
            CutOrder = CutOrder,
            HandingConvention = HandingConvention
        };
    }
    
    /// <summary>
    /// The primary key from the database.
    /// </summary>
    public string? Id { get; set; }
    
    /// <summary>
    /// The ID of the dataset.
    /// </summary>
    private string? DatasetId { get; set; }
    
    /// <summary>
    /// The saw blade thickness.
    /// </summary>
    private double _sawBladeThickness;
    /// <summary>
    /// Attribute bounds are 0.001 to 4; the setter does not enforce them, so they only apply where
    /// the attributes are checked.
    /// </summary>
    [Range(0.001f, 4)]
    public double SawBladeThickness
    {
        get => _sawBladeThickness;
        set => SetProperty(ref _sawBladeThickness, value);
    }
    
    /// <summary>
    /// The additional material required to cover a raked cut.
    /// </summary>
    private double _lengthAddForRakedCuts;
    public double LengthAddForRakedCuts
    {
        get => _lengthAddForRakedCuts;
        set => SetProperty(ref _lengthAddForRakedCuts, value);
    }
    
    /// <summary>
    /// The additional material required to cover an arched cut.
    /// </summary>
    private double _lengthAddForArchedCuts;
    public double LengthAddForArchedCuts
    {
        get => _lengthAddForArchedCuts;
        set => SetProperty(ref _lengthAddForArchedCuts, value);
    }
    
    /// <summary>
    /// The cuts order for the team.
    /// </summary>
    private CutsInOrder _cutOrder;
    public CutsInOrder CutOrder
    {
        get => _cutOrder;
        set => SetProperty(ref _cutOrder, value);
    }
    
    /// <summary>
    /// The direction of our handing convention
    /// </summary>
    private HandingConvention _handingConvention;
    public HandingConvention HandingConvention
    {
        get => _handingConvention;
        set => SetProperty(ref _handingConvention, value);
    }
}
