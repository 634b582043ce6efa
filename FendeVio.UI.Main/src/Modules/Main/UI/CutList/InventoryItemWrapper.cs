/*
 * Wraps an InventoryItem for binding. Each property reads and writes the wrapped model directly
 * and raises change notification, and PartNumber, Length and Units also validate the new value.
 * The wrapper keeps no copy of its own, so edits reach whichever InventoryItem instance was passed
 * in.
 */
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class InventoryItemWrapper : ValidatableBindableBase
    {
        /// <summary>
        /// Kept on the wrapper only, never written to the model, and raises no change notification.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public InventoryItemWrapper()
        {
            Model = new InventoryItem();
        }

        public InventoryItemWrapper(InventoryItem model)
        {
            Model = model;
        }

        public InventoryItem Model { get; set; }

        public string Id
        {
            get
            {
                return Model.Id;
            }
            set
            {
                Model.Id = value;
                RaisePropertyChanged("Id");
            }
        }

        [Required]
        public string PartNumber
        {
            get
            {
                return Model.PartNumber;
            }
            set
            {
                Model.PartNumber = value;
                RaisePropertyChanged();
                ValidateProperty("PartNumber",value);
            }
        }

        public float Length
        {
            get
            {
                return Model.Length;
            }
            set
            {
                Model.Length = value;
                RaisePropertyChanged();
                ValidateProperty("Length", value);
            }
        }

        public int Units
        {
            get
            {
                return Model.Units;
            }
            set
            {
                Model.Units = value;
                RaisePropertyChanged();
                ValidateProperty("Units", value);
            }
        }

        public string Note
        {
            get
            {
                return Model.Note;
            }
            set
            {
                Model.Note = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Wraps the result of the model's DeepCopy in a new wrapper; Quantity is not carried over
        /// and starts again at 1.
        /// </summary>
        public InventoryItemWrapper DeepCopy()
        {
            return new InventoryItemWrapper(this.Model.DeepCopy());
        }


    }
}
