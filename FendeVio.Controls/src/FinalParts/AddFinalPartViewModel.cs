/*
 * Backs a form for adding one miscellaneous part to a job. Setting PartNumber looks the part up
 * through the owning details view model and fills the description, type, package quantity,
 * multiplier and finish choices from it. ToModel then turns the looked-up part and the entered
 * quantity, note and finish into a MiscPart flagged to be saved. The owner must be supplied at
 * construction, because the lookup, the default finish and the job id all come from it. ToModel
 * reads the looked-up part directly, so it needs PartNumber to have matched a part first.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.FinalParts
{
    public class AddFinalPartViewModel : ValidatableViewModel
    {
        internal FinalPartDetailsViewModel Owner
        {
            get;
            set;
        }

        #region Private Fields

        /// <summary>
        /// Starts at 1, so a new form opens with a quantity of one.
        /// </summary>
        private int _quantity = 1;
        /// <summary>
        /// The part found for the current PartNumber, or null when there is no match; ToModel takes
        /// its identity fields from here.
        /// </summary>
        private Part _part;

        private string _partNumber;
        private string _Note;
        private string _finish;
        private string _description;
        private string _PartType;
        private int _PackageQuantity = 1;
        private decimal _Price;
        private float _Multiplier;
        private List<PartFinish> _Finishes;
        private List<Finish> _SupportedFinishes;

        #endregion

        #region Public Properties

        public AddFinalPartViewModel(FinalPartDetailsViewModel owner)
        {
            Owner = owner;
        }

        [Required]
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                Set(ref _quantity, value, nameof(Quantity));
            }
        }

        [Required, MinLength(1), MaxLength(50)]
        public string PartNumber
        {
            get { return _partNumber; }
            set
            {
                Set(() => PartNumber, ref _partNumber, value);

                // The lookup runs every time the setter runs, so the other fields below always
                // follow the latest typed number.
                _part = Owner.FindPart(PartNumber);

                // A failed lookup is reported as a validation error on PartNumber, and
                // ErrorsChanged is raised so bound controls show it.
                if (_part == null)
                {
                    SetPropertyErrors(nameof(PartNumber), new List<string> { "Part not found." });
                    OnErrorsChanged(nameof(PartNumber));
                }

                // Through the null-conditionals, a missing part clears Description and PartType
                // and resets PackageQuantity and Multiplier to 1.
                Description = _part?.Description;
                PartType = _part?.PartType;
                PackageQuantity = _part?.PackageQuantity ?? 1;
                Multiplier = _part?.Multiplier ?? 1.0f;

                // The supported list is only recomputed when the part carries a finish list;
                // otherwise it keeps its previous value.
                if (_part?.Finishes != null)
                {
                    SupportedFinishes = Owner.GetListOfSupportedFinishes(_part);
                }

                Finishes = _part?.Finishes;
                // Prefers the owner's default finish when the part offers it, else the part's
                // first finish. For example, with finishes Clear and Bronze, a default of Bronze
                // picks Bronze, a default of Black picks Clear, and a part with no finishes gives
                // null.
                Finish = _part?.Finishes?.FirstOrDefault(f => f.FinishName == Owner.DefaultFinish)?.FinishName;
                if (Finish == null)
                {
                    Finish = _part?.Finishes?.FirstOrDefault()?.FinishName;
                }
            }
        }

        [MinLength(1), MaxLength(50)]
        public string Note
        {
            get { return _Note; }
            set
            {
                Set(() => Note, ref _Note, value);
            }
        }

        [Required]
        public string Finish
        {
            get { return _finish; }
            set
            {
                Set(() => Finish, ref _finish, value);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                Set(() => Description, ref _description, value);
            }
        }
        public string PartType
        {
            get { return _PartType; }
            set
            {
                Set(() => PartType, ref _PartType, value);
            }
        }
        public int PackageQuantity
        {
            get { return _PackageQuantity; }
            set
            {
                Set(() => PackageQuantity, ref _PackageQuantity, value);
            }
        }
        public decimal Price
        {
            get { return _Price; }
            set
            {
                Set(() => Price, ref _Price, value);
            }
        }
        public float Multiplier
        {
            get { return _Multiplier; }
            set
            {
                Set(() => Multiplier, ref _Multiplier, value);
            }
        }
        public List<PartFinish> Finishes
        {
            get { return _Finishes; }
            set
            {
                Set(() => Finishes, ref _Finishes, value);
            }
        }
        public List<Finish> SupportedFinishes
        {
            get { return _SupportedFinishes; }
            set
            {
                Set(ref _SupportedFinishes, value, nameof(SupportedFinishes));
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Part number, supplier and description come from the found part rather than the form,
        /// while quantity, note and finish come from the form. Price, Multiplier and
        /// PackageQuantity are not copied.
        /// </summary>
        internal MiscPart ToModel()
        {
            return new MiscPart()
            {
                JobId = Owner.JobId,
                PartId = _part.PartID,
                PartNumber = _part.PartNumber,
                ElevationId = 0,
                ComponentType = "Misc - Added",
                Supplier = _part.Supplier,
                Description = _part.Description,
                Quantity = Quantity,
                Note = Note,
                FinishName = Finish,
                Save = true
            };
        }

        #endregion
    }
}
