/*
 * Wraps FrameCategoryLaborRates for editing: four decimal labor rates for one rate category plus a
 * default labor configuration id, copied in by the constructor and written back by ToModel. The
 * default configuration id starts locked. Its setter discards every write until
 * EnableLaborConfigurationSelection sets a flag and re-announces the property, so bound controls
 * re-read the stored value. Null and empty ids are both stored as null at load, on set and on
 * save.
 */
using FendeVio.CommonModels;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using Prism.Events;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Labor
{
    public class FrameCategoryLaborRateViewModel : BindableBase
    {
        private decimal _fabLaborRate;

        private decimal _installLaborRate;

        private decimal _glazingLaborRate;

        private decimal _miscLaborRate;

        private string _defaultLaborConfigurationId;

        private bool _laborConfigurationSelectionEnabled;

        public FrameCategoryLaborRateViewModel(FrameCategoryLaborRates model)
        {
            Category = model.Category;
            FabLaborRate = model.FabLaborRate;
            InstallLaborRate = model.InstallLaborRate;
            GlazingLaborRate = model.GlazingLaborRate;
            MiscLaborRate = model.MiscLaborRate;
            // Writes the field directly because the setter would drop the value here: the
            // selection flag is still false at this point.
            _defaultLaborConfigurationId = NormalizeLaborConfigurationId(model.DefaultLaborConfigurationId);
            // Computed once; Category is get-only, so the name never needs refreshing.
            DisplayName = Category.GetDescription();
        }

        public LaborRateCategory Category { get; }

        public string DisplayName { get; }

        public decimal FabLaborRate
        {
            get
            {
                return _fabLaborRate;
            }
            set
            {
                SetProperty(ref _fabLaborRate, value, "FabLaborRate");
            }
        }

        public decimal InstallLaborRate
        {
            get
            {
                return _installLaborRate;
            }
            set
            {
                SetProperty(ref _installLaborRate, value, "InstallLaborRate");
            }
        }

        public decimal GlazingLaborRate
        {
            get
            {
                return _glazingLaborRate;
            }
            set
            {
                SetProperty(ref _glazingLaborRate, value, "GlazingLaborRate");
            }
        }

        public decimal MiscLaborRate
        {
            get
            {
                return _miscLaborRate;
            }
            set
            {
                SetProperty(ref _miscLaborRate, value, "MiscLaborRate");
            }
        }

        public string DefaultLaborConfigurationId
        {
            get
            {
                return _defaultLaborConfigurationId;
            }
            set
            {
                // While locked, a write from a binding is ignored and no change is raised, so the
                // loaded id survives.
                if (!_laborConfigurationSelectionEnabled)
                {
                    return;
                }
                SetProperty(ref _defaultLaborConfigurationId, NormalizeLaborConfigurationId(value), "DefaultLaborConfigurationId");
            }
        }

        public void EnableLaborConfigurationSelection()
        {
            _laborConfigurationSelectionEnabled = true;
            // Re-raising after unlocking makes a bound control that tried to write while locked
            // show the stored id again.
            RaisePropertyChanged("DefaultLaborConfigurationId");
        }

        public FrameCategoryLaborRates ToModel()
        {
            return new FrameCategoryLaborRates
            {
                Category = Category,
                FabLaborRate = FabLaborRate,
                InstallLaborRate = InstallLaborRate,
                GlazingLaborRate = GlazingLaborRate,
                MiscLaborRate = MiscLaborRate,
                DefaultLaborConfigurationId = NormalizeLaborConfigurationId(DefaultLaborConfigurationId),
            };
        }

        /// <summary>
        /// Example: "" becomes null and "abc" is kept, so the empty and null cases compare alike;
        /// whitespace such as " " is kept as is.
        /// </summary>
        private static string NormalizeLaborConfigurationId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return id;
        }
    }
}
