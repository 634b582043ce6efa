/*
 * Lets the user choose which elevations to print. On navigation it reads a PrintNavigationRequest,
 * wraps each elevation in a SelectElevationWrapper that starts selected, and subscribes to that
 * wrapper's property changes. Each change to Selected refreshes whether the open-shop command can
 * run. OpenShop hands the chosen elevations back through WindowManager.GoBack, and Cancel goes
 * back without them. WindowManager must be set before either command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Prism.Commands;
using System.ComponentModel;
using FendeVio.UI.Common.Prism;
using Prism.Regions;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    /// <summary>
    /// Carries the elevations to offer for printing; it must be passed under the navigation
    /// parameter key "request".
    /// </summary>
    public class PrintNavigationRequest
    {
        public List<Elevation> Elevations { get; set; }

        public PrintNavigationRequest(List<Elevation> elevations)
        {
            this.Elevations = elevations;
        }
    }
    public class PrintElevationsViewModel : Prism.Mvvm.BindableBase, IWindowManagerAware, INavigationAware, IRegionManagerAware
    {
        #region Properties
        private string _title = "Print elevations";

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public ObservableCollection<SelectElevationWrapper> Elevations { get; set; } = new();

        public IRegionManager RegionManager { get; set; }

        public IWindowManager WindowManager { get; set; }


        #endregion

        #region Constructor
        public PrintElevationsViewModel()
        {
           
        }
        #endregion

        #region INavigationAware Methods
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            return;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The as-cast yields null if the "request" parameter holds some other type, so callers
            // must supply a PrintNavigationRequest.
            PrintNavigationRequest request = navigationContext.Parameters["request"] as PrintNavigationRequest;

            foreach (Elevation elevation in request.Elevations)
            {

                var el = new SelectElevationWrapper { Elevation = elevation, Selected = true };
                el.PropertyChanged += ElevationPropertyChanged;
                Elevations.Add(el);
            }

            // Every wrapper starts selected, so this lets the command's enabled state reflect that
            // as soon as the list is filled.
            OpenShopCommand.RaiseCanExecuteChanged();
        }
        #endregion
        #region Commands

        #region Select All Command
        private DelegateCommand _selectAllCommand;

        public DelegateCommand SelectAllCommand =>
            _selectAllCommand ??= new DelegateCommand(SelectAll);

        /// <summary>
        /// Each assignment raises Selected's change event, which runs ElevationPropertyChanged and
        /// refreshes OpenShopCommand.
        /// </summary>
        public void SelectAll()
        {
            foreach (var item in Elevations)
                item.Selected = true;
        }
        #endregion

        #region Clear All Command
        private DelegateCommand _clearAllCommand;

        public DelegateCommand ClearAllCommand =>
            _clearAllCommand ??= new DelegateCommand(ClearAll);

        public void ClearAll()
        {
            foreach (var item in Elevations)
                item.Selected = false;
        }
        #endregion

        #region Cancel Command
        private DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand =>
            _cancelCommand ??= new DelegateCommand(Cancel);

        /// <summary>
        /// Goes back without a result, unlike OpenShop, which passes the selection back.
        /// </summary>
        public void Cancel()
        {
            WindowManager.GoBack();
        }
        #endregion

        #region Open Shop Command
        private DelegateCommand _openShopCommand;

        public DelegateCommand OpenShopCommand =>
            _openShopCommand ??= new DelegateCommand(OpenShop, CanOpenShop);

        private bool CanOpenShop()
        {
            // Enabled only when at least one elevation is ticked, so ClearAll leaves the command
            // disabled.
            return Elevations.Where(el => el.Selected).Count() > 0;
        }

        #endregion

        #endregion

        #region Methods



        /// <summary>
        /// Ignores other property changes, so only toggling Selected causes the command's enabled
        /// state to be re-checked.
        /// </summary>
        private void ElevationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectElevationWrapper.Selected))
            {
                OpenShopCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Keeps the on-screen order, wraps each selected elevation in a new ElevationWrapper, and
        /// returns that list to the previous window.
        /// </summary>
        public void OpenShop()
        {
            List<ElevationWrapper> selectedElevations = new();
            foreach (var el in Elevations.Where(el => el.Selected))
            {
                selectedElevations.Add(new ElevationWrapper(el.Elevation));
            }

            WindowManager.GoBack(selectedElevations);
        }
        #endregion

    }
}
