/*
 * Bindable, validatable view of an Elevation used when entering a new one. Every property except
 * EntranceId reads and writes the wrapped model directly and raises change notification, so the
 * model is edited in place with no copy or commit step. Description and Mark are the model's Name
 * and Code under other names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class NewElevationWrapper : ValidatableBindableBase
    {
        private string _entranceId;

        public NewElevationWrapper()
            : this(new Elevation())
        {
        }

        public NewElevationWrapper(Elevation elevation)
        {
            Model = elevation ?? throw new ArgumentNullException(nameof(elevation));
        }

        /// <summary>
        /// Assigning Model directly raises no notifications, so bound views keep showing the old
        /// values.
        /// </summary>
        public Elevation Model { get; set; }

        public string FrameId
        {
            get { return Model.FrameId; }
            set
            {
                Model.FrameId = value;
                RaisePropertyChanged(nameof(FrameId));
            }
        }
        
        [MaxLength(250)]
        public string Description
        {
            get { return Model.Name; }
            set
            {
                Model.Name = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Mark is required and limited to 24 characters; it writes the model's Code, and
        /// uniqueness against other elevations is not checked here.
        /// </summary>
        [MaxLength(24, ErrorMessage = "Mark should contain no more than 24 characters")]
        [Required]
        public string Mark
        {
            get { return Model.Code; }
            set
            {
                Model.Code = value;
                RaisePropertyChanged(nameof(Mark));
            }
        }

        public bool IsPunchOpening
        {
            get { return Model.IsPunchOpening; }
        }

        public ElevationTypesEnum ElevationType
        {
            get { return Model.ElevationType; }
            set
            {
                Model.ElevationType = value;

                RaisePropertyChanged(nameof(ElevationType));
                // IsPunchOpening has no setter and reads the model, so it is re-announced whenever
                // the type changes.
                RaisePropertyChanged(nameof(IsPunchOpening));
            }
        }

        public string FinishId
        {
            get { return Model.FinishId; }
            set
            {
                Model.FinishId = value;
                RaisePropertyChanged(nameof(FinishId));
            }
        }

        /// <summary>
        /// Unlike the other properties, EntranceId is held only on the wrapper and never reaches
        /// the Elevation model.
        /// </summary>
        public string EntranceId
        {
            get { return _entranceId; }
            set
            {
                SetProperty(ref _entranceId, value);
                RaisePropertyChanged(nameof(EntranceId));
            }
        }
    }
}
