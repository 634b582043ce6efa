/*
 * Lets the user pick elevations from a supplied list: navigation fills ElevationsToSelect from an
 * ElevationsSelectionViewNavigationRequest, the view's code-behind mirrors the grid selection into
 * SelectedElevations, and Save hands a list of that selection back through WindowManager.GoBack
 * while Cancel goes back without a result. The Save command's enabled state is refreshed on every
 * change to SelectedElevations through a CollectionChanged handler attached in OnNavigatedTo.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Elevations
{
    public class ElevationsSelectionViewModel : BindableBase, INavigationAware, IWindowManagerAware
    {
        #region Fields
        private readonly IEventAggregator _eventAggregator;
        private bool _hasUserLock;
        private ObservableCollection<Models.Elevation> _elevationsToSelect;
        private ObservableCollection<Models.Elevation>? _selectedElevations;
        #endregion

        #region Constructor
        public ElevationsSelectionViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Properties
        public string Title { get; set; }
        /// <summary>
        /// Must be assigned before Save or Cancel run, since both call it directly.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        public bool HasUserLock
        {
            get { return _hasUserLock; }
            set { SetProperty(ref _hasUserLock, value); }
        }
        public ObservableCollection<Models.Elevation> ElevationsToSelect
        {
            get { return _elevationsToSelect; }
            set { SetProperty(ref _elevationsToSelect, value); }
        }

        /// <summary>
        /// Created on first read and never replaced, as there is no setter; callers change it in
        /// place, which keeps the CollectionChanged subscription attached to the live collection.
        /// </summary>
        public ObservableCollection<Models.Elevation> SelectedElevations
        {
            get
            {
                if (_selectedElevations == null)
                {

                    _selectedElevations = new ObservableCollection<Models.Elevation>();
                }
                return _selectedElevations;
                
            }
            
        }
       
        #endregion

        #region INavigationAware Process
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameters must carry the request under the key "request"; an object of another
            // type there fails the cast.
            var request = (ElevationsSelectionViewNavigationRequest)navigationContext.Parameters["request"];

            this.Title = "Save To";

            // A fresh collection is filled item by item, so later changes to the request's list do
            // not appear here.
            this.ElevationsToSelect = new ObservableCollection<Models.Elevation>();
            
            foreach (var elevation in request.ElevationsToSelect)
            {
                this.ElevationsToSelect.Add(elevation);
            }

            // Until this runs, selection changes do not refresh the Save command's enabled state.
            this.SelectedElevations.CollectionChanged += new NotifyCollectionChangedEventHandler(this.CollectionChangedMethod);
          
        }

        private void CollectionChangedMethod(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SaveCommand.RaiseCanExecuteChanged();
              
        }

        /// <summary>
        /// Returning false makes Prism create a new view and view model for each navigation instead
        /// of reusing this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion

        #region Command Process

        #region Cancel Command
        private DelegateCommand? _cancelCommand;

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel()
        {
            WindowManager.GoBack();
        }

        #endregion //Cancel Command
        #region Save Command
        private DelegateCommand _saveCommand;

        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));

        /// <summary>
        /// Save is enabled only when at least one elevation is selected; an empty selection
        /// disables it.
        /// </summary>
        private bool CanSave()
        {
            bool canSave = false;

            if (this.SelectedElevations.Count > 0)
            {
                canSave = true;
            }

            return canSave;

           
        }

        private void Save()
        {

            // ToList takes a snapshot, so the returned list stays fixed even if the selection
            // changes afterwards.
            WindowManager.GoBack(this.SelectedElevations.ToList());
           
        }
        #endregion //Save Command

        #endregion //Command Process
    }
}
