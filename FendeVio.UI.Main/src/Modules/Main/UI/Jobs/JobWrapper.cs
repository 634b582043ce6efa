/*
 * Adapts a Job model for WPF data binding and attribute validation. Editable properties write
 * straight through to the wrapped Job, raise change notification and validate the new value.
 * Read-only properties build display strings from the job's framing systems, elevations and cut
 * list. Finish lookups search the finish list given to the constructor, and Statuses is filled
 * once from the Status enum to feed a picker.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CalvaVex.MVVM;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public class JobWrapper : ValidatableBindableBase
    {
        public Job Job { get; set; }
        public List<Finish> Finishes { get; }

        public ObservableCollection<EnumItem> Statuses { get; } = new ObservableCollection<EnumItem>();

        private readonly IAppService _appService;

        /// <summary>
        /// A null job throws at once. The finishes list is kept as given and later searched by the
        /// Finish and FinishId getters.
        /// </summary>
        public JobWrapper(Job job, List<Finish> finishes, IAppService appService)
        {
            _appService = appService;
            Job = job ?? throw new System.ArgumentNullException();
            Finishes = finishes;
            Statuses.Clear();
            foreach (var status in EnumExtensions.ToList(typeof(Status)))
            {
                Statuses.Add(status);
            }
        }

        #region Job Properties

        [Required(AllowEmptyStrings = false), StringLength(75, MinimumLength = 3, ErrorMessage = "Job name must be more than 3 characters.")]
        public string Name { get => Job.Name; set { Job.Name = value; RaisePropertyChanged(); ValidateProperty(value); } }
        public string VendorName => Job.VendorName;
        /// <summary>
        /// Joins each framing system's description with a newline, so a multi-line cell can show
        /// one system per line; no systems gives an empty string.
        /// </summary>
        public string FramingSystems
        {
            get
            {
                var framingSystems = new List<string>();

                foreach (var framingSystem in Job.FramingSystems)
                {
                    framingSystems.Add(framingSystem.Description);
                }

                return string.Join("\n", framingSystems.ToArray());
            }
        }
        public Finish Finish
        {
            // Returns null when no finish in the list has the job's FinishId.
            get { return Finishes.Find(x => x.Id == Job.FinishId); }
            set { Job.FinishId = value.Id; RaisePropertyChanged(); ValidateProperty(value); }
        }

        public string FinishId
        {
            // Like Finish, this getter returns null when no finish matches the job's FinishId.
            get { return Finishes.Find(x => x.Id == Job.FinishId)?.Id; }
            set { Job.FinishId = value; RaisePropertyChanged(); ValidateProperty(value); }
        }

        [MaxLength(255)]
        public string Estimator => Job.Estimator;

        [MaxLength(255)]
        public Status Status
        {
            // A job with no stored status reads as Bidding; otherwise the stored string is parsed
            // back by enum name, the same form the setter writes with ToString.
            get { return (Status)(Job.Status != null ? System.Enum.Parse(typeof(Status), Job.Status) : Status.Bidding); }
            set { Job.Status = value.ToString(); }
        }

        public string Perimeter
        {
            get
            {
                double perim = 0;
                foreach (var elevation in Job.Elevations)
                {
                    // Each panel adds twice its width plus height, e.g. 2 panels of 36 by 48 add
                    // 2*2*(36+48) = 336.
                    perim += (elevation.NumberOfPanels * 2) * (elevation.OriginalWidth + elevation.OriginalHeight);
                }
                return perim.ToString();
            }
        }

        /// <summary>
        /// Null, not "0", when the job has no cut list collection.
        /// </summary>
        public string CutCount => Job.CutListModifications?.Count.ToString();

        [MaxLength(255)]
        public string Notes { get => Job.Notes; set { Job.Notes = value; RaisePropertyChanged(); ValidateProperty(value); } }

        #endregion
    }
}
