/*
 * Wraps an AccessoryList model and its AccessoryPart entries in bindable, validating view models
 * for editing. The list view model builds one row view model per model part and adds a blank row
 * at the end when needed for new entry. Row edits write straight through to their AccessoryPart,
 * and UpdateModel must be called to copy the kept rows back into the model's own list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Accessories
{
    public class AccessoryListViewModel : ValidatableBindableBase 
    {
        public AccessoryListViewModel(AccessoryType type) : this(new AccessoryList() {Type = type} )
        {}

        public AccessoryListViewModel(AccessoryList model)
        {
            Model = model;
            AccessoryParts = new ObservableCollection<AccessoryListPartViewModel>(model.AccessoryParts.Select(p => new AccessoryListPartViewModel(p)));
            // Adds the blank row when the loaded list is empty or its last part has a part number,
            // so a model ending in a part without a number gets no extra row.
            if (AccessoryParts.Count == 0 || AccessoryParts.Last().PartNumber != null)
                AccessoryParts.Add(new AccessoryListPartViewModel());
        }

        public AccessoryList Model { get; set; }

        public AccessoryType Type
        {
            get => Model.Type;
            set
            {
                Model.Type = value;
                RaisePropertyChanged(nameof(Type));
                ValidateProperty(nameof(Type), value);
            }
        }

        public ObservableCollection<AccessoryListPartViewModel> AccessoryParts { get; set; }

        /// <summary>
        /// Replaces the model's list with only the rows that have a Part selected or a part number,
        /// which includes rows loaded from the model. Blank rows are left out.
        /// </summary>
        public void UpdateModel()
        {
            Model.AccessoryParts =
                new List<AccessoryPart>(
                    AccessoryParts.Where(ap => ap.Part != null || ap.PartNumber != null)
                        .Select(ap => ap.Model));
        }
    }

    public class AccessoryListPartViewModel : ValidatableBindableBase 
    {
        public AccessoryListPartViewModel()
        {
            // Backs a blank entry row with a new AccessoryPart built from two nulls.
            Model = new AccessoryPart(null, null);
        }

        public AccessoryListPartViewModel(AccessoryPart part)
        {
            Model = part;
        }

        public AccessoryPart Model { get; set; }

        [Required()] 
        public string PartNumber
        {
            get => Model.PartNumber;
            set
            {
                // The equality check skips notification and validation when the same value is
                // written again, as when the Part setter copies a number already present.
                if (Model.PartNumber != value)
                {
                    Model.PartNumber = value;
                    RaisePropertyChanged(nameof(PartNumber));
                    ValidateProperty(nameof(PartNumber), value);
                    RaisePropertyChanged(nameof(PartNumber));
                }
            }
        }

        [Range(0, 10000)] 
        public int Quantity
        {
            get => Model.Quantity;
            set
            {
                // The value reaches the model before ValidateProperty runs, so the 0 to 10000
                // range check reports on a value already stored.
                if (Model.Quantity != value)
                {
                    Model.Quantity = value;
                    RaisePropertyChanged(nameof(Quantity));
                    ValidateProperty(nameof(Quantity), value);
                }
            }
        }

        private Part _part;

        public Part Part
        {
            get => _part;
            // Selecting a Part copies its PartNumber and Type into the model and raises change for
            // the derived PartTypeName and Description. Setting null clears both model fields.
            set
            {
                SetProperty(ref _part, value);
                PartNumber = _part?.PartNumber;
                Model.PartTypeName = value?.Type;
                RaisePropertyChanged(nameof(PartTypeName));
                RaisePropertyChanged(nameof(PartNumber));
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string PartTypeName => Model.PartTypeName;
        /// <summary>
        /// Read from the selected Part rather than the model, so rows loaded from a model show no
        /// description until a Part is assigned.
        /// </summary>
        public String Description => Part?.Description;
    }
}
