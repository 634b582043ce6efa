/*
 * Wraps a single part type string for editing. Id and Type both read and write the same Model
 * value.
 */
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartTypeWrapper : ValidatableBindableBase
    {
        private bool _isSavedInDb;

        public PartTypeWrapper()
        {
        }

        public PartTypeWrapper(string type)
        {
            // The constructor sets Model directly, so no change notice or validation runs.
            Model = type;
        }

        public string Model { get; set; }

        public string Id
        {
            get { return this.Model; }
            set
            {
                Model = value;
                RaisePropertyChanged(nameof(Id));
                // Setting Id notifies and validates only under the name Id, so bindings to Type
                // are not told of the shared change.
                ValidateProperty(nameof(Id), value);
            }
        }

        [Required(AllowEmptyStrings = false)]
        [StringLength(50, MinimumLength = 2)]
        public string Type
        {
            get { return this.Model; }
            set
            {
                Model = value;
                RaisePropertyChanged(nameof(Type));
                ValidateProperty(nameof(Type), value);
            }
        }

        public bool IsSavedInDb
        {
            get { return _isSavedInDb; }
            set { SetProperty(ref _isSavedInDb, value); }
        }
    }
}
