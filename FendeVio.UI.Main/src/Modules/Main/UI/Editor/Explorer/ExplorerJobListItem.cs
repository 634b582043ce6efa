/*
 * Wraps a Job for the explorer. Name reads and writes the model directly and carries required and
 * 250-character limits as data annotations. Elevations holds one new ExplorerElevationListItem per
 * model elevation. It is rebuilt only by UpdateWrapperFromModel, which the constructor calls once,
 * so later changes to the model's elevation list appear only after another call.
 */
using Prism.Events;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Data.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models;


namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ExplorerJobListItem : ValidatableBindableBase
    {
        private bool _showIdPrefix;
        private ExplorerElevationsCollection _elevations;

        public ExplorerJobListItem(Job job)
        {
            this.Model = job;
            this._elevations = new ExplorerElevationsCollection();
            UpdateWrapperFromModel();
        }

        public Job Model { get; set; }

        public bool ShowIdPrefix
        {
            get => _showIdPrefix;
            set
            {
                if (SetProperty(ref _showIdPrefix, value))
                    RaisePropertyChanged(nameof(IdDisplay));
            }
        }

        [Required]
        [MaxLength(250)]
        public string Name 
        {
            get => Model.Name;
            set 
            { 
                Model.Name = value;
                RaisePropertyChanged(nameof(Name));
            } 
        }

        public string IdDisplay => ShowIdPrefix ? "[" + Model.Id + "] " : string.Empty;

        #region ObservableCollection Properties

        public ExplorerElevationsCollection Elevations
        {
            get => _elevations;
            set => SetProperty(ref _elevations, value);
        }

        #endregion

        /// <summary>
        /// Updates the wrapper properties based on the current model
        /// </summary>
        public void UpdateWrapperFromModel()
        {
            // Creates new wrappers on every call, so processing counts and errors held by the
            // previous wrappers are not carried over.
            var elevations = Model.Elevations.Select(e => new ExplorerElevationListItem(e));
            this.Elevations.UpdateElevations(elevations);
        }

        public bool IsElevation => false;
    }
}
