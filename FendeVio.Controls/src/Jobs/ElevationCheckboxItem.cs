/*
 * Pairs an elevation with a bindable checked flag, so a list of checkboxes can show each elevation
 * and report changes through Set.
 */
using GalaSoft.MvvmLight;
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Jobs
{
    public class ElevationCheckboxItem : FendeVio.UIFramework.Mvvm.ViewModelBase
    {
        private bool _IsChecked = false;
        public ElevationModel Elevation { get; set; }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { Set(ref _IsChecked, value); }
        }

    }
}
