/*
 * Wraps a GlassType for Prism binding. Each setter writes straight into the shared model only when
 * the value differs, then raises PropertyChanged for that property, so edits are visible through
 * Model too. The view model adds no validation of its own.
 */
using Prism.Mvvm;
using System.Drawing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Glass;

/// <summary>
/// ViewModel wrapper for GlassType that provides property change notifications
/// </summary>
public class GlassTypeViewModel : BindableBase
{
    private readonly GlassType _model;

    public GlassTypeViewModel(GlassType model)
    {
        _model = model;
    }

    public GlassType Model => _model;

    public string Id
    {
        get => _model.Id;
        set
        {
            // Assigning an equal value skips both the write and the notification.
            if (_model.Id != value)
            {
                _model.Id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
    }

    public string DatasetId
    {
        get => _model.DatasetId;
        set
        {
            if (_model.DatasetId != value)
            {
                _model.DatasetId = value;
                RaisePropertyChanged(nameof(DatasetId));
            }
        }
    }

    public string GlassTypeName
    {
        get => _model.GlassTypeName;
        set
        {
            if (_model.GlassTypeName != value)
            {
                _model.GlassTypeName = value;
                RaisePropertyChanged(nameof(GlassTypeName));
            }
        }
    }

    public Color? DisplayColor
    {
        get => _model.DisplayColor;
        set
        {
            // The comparison uses lifted nullable equality, so changing between null and a colour
            // counts as a change.
            if (_model.DisplayColor != value)
            {
                _model.DisplayColor = value;
                RaisePropertyChanged(nameof(DisplayColor));
            }
        }
    }

    /// <summary>
    /// Returns true if this is a predefined (built-in) glass type
    /// </summary>
    public bool IsPredefined => string.IsNullOrEmpty(_model.DatasetId);
}
