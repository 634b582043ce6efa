/*
 * Wraps a Job for the explorer tree. Name reads and writes the job's own Name and is annotated as
 * required with at most 250 characters. Elevations mirrors the job's elevations as wrapped items
 * placed after the collection's fixed tables entry.
 */
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ExplorerJobListItem : ValidatableBindableBase
    {
        private bool _showIdPrefix;
        private ExplorerElevationsCollection _elevations;

        public ExplorerJobListItem(Job job)
        {
            // Model must be set before UpdateWrapperFromModel runs, since that method reads
            // Model.Elevations. A null job or a null Elevations list throws here.
            Model = job;
            _elevations = new ExplorerElevationsCollection();
            this.UpdateWrapperFromModel();
        }

        public Job Model { get; set; }

        public bool ShowIdPrefix
        {
            get => _showIdPrefix;
            set
            {
                if (SetProperty(ref _showIdPrefix, value))
                {
                    RaisePropertyChanged(nameof(IdDisplay));
                }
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

        public string IdDisplay => ShowIdPrefix ? $"[{Model.Id}] " : string.Empty;

        public ExplorerElevationsCollection Elevations
        {
            get => _elevations;
            set => SetProperty(ref _elevations, value);
        }

        /// <summary>
        /// Builds fresh wrappers for every elevation and replaces all items after the collection's
        /// first one. Call it again after the job's elevations change, because nothing here tracks
        /// them.
        /// </summary>
        public void UpdateWrapperFromModel()
        {
            var wrappedElevations = Model.Elevations.Select(e => new ExplorerElevationListItem(e));
            this.Elevations.UpdateElevations(wrappedElevations);
        }

        public bool IsElevation => false;
    }
}
