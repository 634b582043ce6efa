/*
 * Wraps one LinealPart row for editing, with data-annotation validation through
 * ValidatableBindableBase. PartNumber, Quantity and LengthAdjustment read and write the model
 * directly, and they raise change and validate only when the value differs. Choosing a Part copies
 * its type name and part number onto the model. The Part object itself is held only here.
 */
using FendeVio.Models;
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Modules.Main.UI.LinealComponents
{
    public class LinealComponentPartViewModel : ValidatableBindableBase
    {
        #region Private Fields

        private Part _part;

        #endregion

        #region Constructor

        /// <summary>
        /// A fresh LinealPart keeps Model non-null for a blank row.
        /// </summary>
        public LinealComponentPartViewModel()
            : this(new LinealPart())
        {
        }

        public LinealComponentPartViewModel(LinealPart part)
        {
            Model = part;
        }

        #endregion

        #region Properties

        public LinealPart Model { get; set; }

        /// <summary>
        /// Required flags null and empty part numbers once ValidateProperty runs.
        /// </summary>
        [Required]
        public string PartNumber
        {
            get { return Model.PartNumber; }
            set
            {
                if (Model.PartNumber != value)
                {
                    Model.PartNumber = value;
                    RaisePropertyChanged(nameof(PartNumber));
                    ValidateProperty(nameof(PartNumber), value);
                }
            }
        }

        /// <summary>
        /// Inclusive range. A value of 10001 is still stored in the model, because the write
        /// happens before ValidateProperty reports the error.
        /// </summary>
        [Range(0, 10000)]
        public int Quantity
        {
            get { return Model.Quantity; }
            set
            {
                if (Model.Quantity != value)
                {
                    Model.Quantity = value;
                    RaisePropertyChanged(nameof(Quantity));
                    ValidateProperty(nameof(Quantity), value);
                }
            }
        }

        /// <summary>
        /// A null value passes the Range check.
        /// </summary>
        [Range(-200, 200)]
        public double? LengthAdjustment
        {
            get { return Model.LengthAdjustment; }
            set
            {
                if (Model.LengthAdjustment != value)
                {
                    Model.LengthAdjustment = value;
                    RaisePropertyChanged(nameof(LengthAdjustment));
                    ValidateProperty(nameof(LengthAdjustment), value);
                }
            }
        }

        public Part Part
        {
            get { return _part; }
            set
            {
                // PartNumber is assigned through its setter so it is validated. Clearing Part sets
                // PartNumber to null, which raises the Required error.
                SetProperty(ref _part, value);

                Model.PartTypeName = value?.Type;
                PartNumber = _part?.PartNumber;
                // PartTypeName has no setter of its own, so its change is announced here after the
                // model is updated.
                RaisePropertyChanged(nameof(PartTypeName));
            }
        }

        public string PartTypeName
        {
            get { return Model?.PartTypeName; }
        }

        #endregion
    }
}
