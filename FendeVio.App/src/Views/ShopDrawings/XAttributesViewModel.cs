/*
 * Loads a job's custom attributes into editable rows and writes them back. Activate must run
 * first, since it sets the Job and Attributes that Save reads; Save replaces the job's whole
 * attribute set and updates the job through IJobService.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;

namespace FendeVio.App.Views.ShopDrawings
{
    public class XAttributesViewModel : ViewModelBase
    {
        private readonly IJobService _jobService;

        private List<XAttributeViewModel> _attributes;
        private RelayCommand _saveCommand;

        public JobModel Job { get; set; }

        public XAttributesViewModel(IJobService jobService)
        {
            _jobService = jobService;
        }

        public List<XAttributeViewModel> Attributes
        {
            get { return _attributes; }
            set { Set(ref _attributes, value); }
        }

        /// <summary>
        /// Created on first use with no CanExecute condition, so it can always run.
        /// </summary>
        public RelayCommand SaveCommand => _saveCommand ?? (_saveCommand = new RelayCommand(Save));

        public void Save()
        {
            XAttributes xAttributes = new XAttributes();
            foreach (XAttributeViewModel viewModel in Attributes)
            {
                // Rows with a name error are left out of the new set, so saving drops them from
                // the job.
                if (viewModel.HasErrors)
                {
                    // Skip invalid items.
                    continue;
                }

                xAttributes.Add(viewModel.Name, viewModel.Value);
            }
            Job.XAttributes = xAttributes;
            _jobService.Update(Job);
        }

        public void Activate(XAttributesNavigationContext context)
        {
            Job = _jobService.FindOne(context.JobId);
            List<XAttributeViewModel> attributeViewModels = new List<XAttributeViewModel>();
            // A job with null attributes opens with an empty list.
            if (Job.XAttributes != null)
            {
                foreach (var keyValuePair in Job.XAttributes)
                {
                    attributeViewModels.Add(new XAttributeViewModel(keyValuePair.Key, keyValuePair.Value));
                }
            }
            Attributes = attributeViewModels;
        }
    }
}
