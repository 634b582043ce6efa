/*
 * Wraps one part type string for binding and validation. Id and Type both read and write the same
 * Model string, and each raises change notification and validation under its own name, while
 * IsSavedInDb is a separate notifying flag. Setting Model directly, as the constructor does,
 * raises neither.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Parts;

public class PartTypeWrapper : ValidatableBindableBase
{
    private bool _isSavedInDb;
    public PartTypeWrapper()
    { }
    public PartTypeWrapper(string type)
    { Model = type; }
    public string Model { get; set; }
    public string Id { get => Model; set
        {
            Model = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Id), value);
        }
    }
    [Required(AllowEmptyStrings = false)]
    [StringLength(50, MinimumLength = 2)]
    public string Type { get => Model; set
        {
            Model = value;
            RaisePropertyChanged();
            ValidateProperty(nameof(Type), value);
        }
    }
    public bool IsSavedInDb
    {
        get => _isSavedInDb;
        set => SetProperty(ref _isSavedInDb, value);
    }
}
