/*
 * Binding wrapper for a job being created: each property reads and writes straight through to
 * Model, raises change notification and validates the new value. Both constructors copy the
 * editor's auto-splice settings into the job's Settings; the one without a job starts from a new
 * Job.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public class NewJobWrapper : ValidatableBindableBase
    {
		public NewJobWrapper(EditorSettings editorSettings) : this(new Job(), editorSettings)
		{
        }
        public NewJobWrapper(Job job, EditorSettings editorSettings)
        {
            // A null job throws before any settings are copied.
            Model = job ?? throw new ArgumentNullException(nameof(job));
            Model.Settings.DoNotAskAgainAutoSplice = editorSettings.DoNotAskAgainAutoSplice;
            Model.Settings.AutoSpliceAtLength = editorSettings.AutoSpliceAtLength;
        }

        public Job Model { get; set; }


		public string FinishId
		{
            get
            {
                return Model.FinishId;
            }

            set
            {
                Model.FinishId = value;
                RaisePropertyChanged();

                ValidateProperty(value);
            }
		}

        public string VendorId
		{
            get
            {
                return Model.VendorId;
            }

            set
            {
                Model.VendorId = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
		}

		/// <summary>
		/// The Required message covers a null or empty name; the StringLength message covers
		/// lengths outside 3 to 75, e.g. "Ab" with 2 characters, or 76 characters.
		/// </summary>
		[Required(AllowEmptyStrings = false, ErrorMessage = "A job name is required."), StringLength(75, MinimumLength = 3, ErrorMessage = "Job name must be more than 3 characters.")]
		public string Name
		{
            get
            {
                return Model.Name;
            }

            set
            {
                Model.Name = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
		}

		public string Estimator
		{
			get
			{
				return Model.Estimator;
			}

			set
			{
				Model.Estimator = value;
				RaisePropertyChanged();
				ValidateProperty(value);
			}
		}

	}
}
