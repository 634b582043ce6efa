/*
 * Holds one editable cut-list row for binding, with change notification and data-annotation
 * validation from its base class. FromModel copies a CutListItem or CutListModification into the
 * properties, and ToModel builds a CutListModification back from them. A row has two labels: a
 * generated one set through SetGeneratedLabel and an optional custom one. State drives the
 * computed IsExcluded, IsModifiedByUser, IsAddedByUser and IsNewRowItem flags. Assigning Part
 * refreshes the part number, display number and description.
 */
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class CutListItemViewModel : ValidatableBindableBase
    {
        public CutListItemViewModel()
        {
        }

        /// <summary>
        /// Copies the model first and then assigns Part, whose setter overwrites PartNumber from
        /// the part; a null part therefore leaves PartNumber, DisplayPartNumber and Description
        /// null.
        /// </summary>
        public CutListItemViewModel(CutListItem cli, Part part)
        {
            FromModel(cli);
            Part = part;
            Description = part?.Description;
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private string _displayPartNumber;
        public string DisplayPartNumber
        {
            get { return _displayPartNumber; }
            set { SetProperty(ref _displayPartNumber, value); }
        }

        private string _partNumber;
        public string PartNumber
        {
            get { return _partNumber; }
            set { SetProperty(ref _partNumber, value); }
        }

        private string _finishId;
        private string _finishName;

        public string FinishName
        {
            get { return _finishName; }
            set { SetProperty(ref _finishName, value); }
        }

        public string FinishId
        {
            get { return _finishId; }
            set { SetProperty(ref _finishId, value); }
        }

        private int _quantity = 1;
        /// <summary>
        /// Both range bounds are inclusive, so 0.125 and 10000 pass validation and 0.1 fails.
        /// </summary>
        [Required]
        [Range(0.125, 10000, ErrorMessage = "Please enter value bigger than 0.125 and smaller than {2}")]
        public double Length
        {
            get { return _length; }
            set { SetProperty(ref _length, value); }
        }

        [Range(1, int.MaxValue)]
        public int Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        private double _length;
        private string _customLabel;
        private string _generatedLabel;
        /// <summary>
        /// Shows the custom label unless it is null or empty; for example, generated "A1" with
        /// custom "" gives "A1", and custom "X" gives "X".
        /// </summary>
        public string Label
        {
            get { return string.IsNullOrEmpty(_customLabel) ? _generatedLabel : _customLabel; }
            // Typing the generated label back in clears the custom label, so the row follows later
            // generated changes again; the closing RaisePropertyChanged refreshes the binding even
            // when SetProperty saw no change.
            set
            {
                if (value != _generatedLabel)
                    SetProperty(ref _customLabel, value);
                else
                    SetProperty(ref _customLabel, null);

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stores the generated label without touching the custom one and notifies Label, since the
        /// shown text changes whenever no custom label is set.
        /// </summary>
        public void SetGeneratedLabel(string generatedLabel)
        {
            _generatedLabel = generatedLabel;
            RaisePropertyChanged("Label");
        }

        private string _elevationId;
        [Required]
        public string ElevationId
        {
            get { return _elevationId; }
            set { SetProperty(ref _elevationId, value); }
        }

        private Part _part;
        public Part Part
        {
            get { return _part; }
            // The dependent fields are copied once the part is stored, and nothing here listens to
            // the Part object, so its later changes show only when Part is assigned again.
            set
            {
                SetProperty(ref _part, value);

                PartNumber = Part?.PartNumber;
                DisplayPartNumber = Part?.DisplayPartNumber;
                Description = Part?.Description;
            }
        }


        private CutListItemState state;
        public CutListItemState State
        {
            get { return state; }
            // The Is* flags are computed from State, so a change of State raises their names by
            // hand.
            set
            {
                SetProperty(ref state, value);

                RaisePropertyChanged("IsExcluded");
                RaisePropertyChanged("IsModifiedByUser");
                RaisePropertyChanged("IsAddedByUser");

            }
        }


        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        private AssemblyType _assemblyType;
        public AssemblyType AssemblyType
        {
            get { return _assemblyType; }
            set { SetProperty(ref _assemblyType, value); }
        }


        #region Metadata

        private bool _isRaked;
        public bool IsRaked
        {
            get { return _isRaked; }
            set { SetProperty(ref _isRaked, value); }
        }

        #endregion

        #region CLC

        /// <summary>
        /// A row counts as new only while it is Added and has no Id yet.
        /// </summary>
        public bool IsNewRowItem => Id == null && State == CutListItemState.Added;
        public bool IsExcluded => State == CutListItemState.Deleted;
        public bool IsModifiedByUser => State == CutListItemState.Modified;
        public bool IsAddedByUser => State == CutListItemState.Added;

        /// <summary>
        /// Built from the generated label rather than the custom one, so renaming a row keeps its
        /// key; elevation "E1", part "P100" and generated label "A1" give "E1:P100:A1".
        /// </summary>
        public string Key => $@"{ElevationId}:{PartNumber}:{_generatedLabel}";

        private string _leftMiterAngleText;
        public string End1MiterAngleText
        {
            get { return _leftMiterAngleText; }
            set { SetProperty(ref _leftMiterAngleText, value); }
        }

        private string _rightMiterAngleText;
        public string End2MiterAngleText
        {
            get { return _rightMiterAngleText; }
            set { SetProperty(ref _rightMiterAngleText, value); }
        }

        #endregion

        /// <summary>
        /// Assigns _customLabel directly, bypassing the Label setter's comparison;
        /// SetGeneratedLabel then raises Label once both values are in place.
        /// </summary>
        public void FromModel(CutListModification item)
        {
            Id = item.Id;
            PartNumber = item.PartNumber;
            Quantity = item.Quantity;
            _customLabel = item.ShowLabel;
            SetGeneratedLabel(item.Label);
            ElevationId = item.ElevationId;
            Length = item.Length;


            State = item.State;
        }

        /// <summary>
        /// Finish values go through null-conditional access, so an item without a finish leaves
        /// FinishId and FinishName null; the labels are set last, as in the other overload.
        /// </summary>
        public void FromModel(CutListItem item)
        {
            Id= item.Id;
            PartNumber = item.PartNumber;
            Quantity = item.Quantity;
            ElevationId = item.ElevationId;
            Length = item.Length;
            State = item.State;

            AssemblyType = item.AssemblyType;



            IsRaked = item.IsRaked;

            End1MiterAngleText = item.End1MiterAngleText;
            End2MiterAngleText = item.End2MiterAngleText;

            _finishId = item.Finish?.Id;
            FinishName = item.Finish?.Name;

            FinishId = item.Finish?.Id;

            _customLabel = item.ShowLabel;
            SetGeneratedLabel(item.Label);


        }

        /// <summary>
        /// The object initializer runs after the constructor, so Label and ShowLabel keep the
        /// generated and custom labels apart, while the constructor receives the label currently
        /// shown.
        /// </summary>
        public CutListModification ToModel()
        {
            var itemModel = new CutListModification(PartNumber, ElevationId, Label)
            {
                Id = Id,
                Label = _generatedLabel,
                ShowLabel = _customLabel,
                AssemblyType = AssemblyType,
                State = State,
                Length = Length,
                Quantity = Quantity
                

            };


            return itemModel;
        }
    }
}
