/*
 * Runs a screen that asks the server to copy predefined parts into the user's catalog for one
 * vendor. Navigation supplies the vendor id in OnNavigatedTo, and the view binds the five option
 * flags on PartSyncRequest. BeginPartSyncCommand then sends those flags with that id through the
 * API client. If the response reports any inserted or updated part, the part cache is invalidated
 * and the window goes back. IsBusy is true only while the call runs, and a failure goes to the
 * error logger without going back.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Parts
{
    public class PartSyncViewModel : BindableBase, IWindowManagerAware, INavigationAware
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IDataCacheClient _partCacheClient;

        /// <summary>
        /// Null until OnNavigatedTo runs, and replaced on each later navigation.
        /// </summary>
        private string vendorId;
        /// <summary>
        /// Holds the user's choices, with every flag false at the start.
        /// </summary>
        private PartSyncRequestViewModel _partSyncRequest = new PartSyncRequestViewModel();
        private bool _isBusy;
        private DelegateCommand _beginPartSyncCommand;
        private DelegateCommand _cancelCommand;

        public PartSyncViewModel( IErrorLogger errorLogger, IApiClient apiClient, IDataCacheClient partCacheClient )
        {
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _partCacheClient = partCacheClient;
        }

        /// <summary>
        /// Set from outside through IWindowManagerAware. Both commands call it with no null check,
        /// so it must be set before either one runs.
        /// </summary>
        public IWindowManager WindowManager { get; set; }


        public PartSyncRequestViewModel PartSyncRequest
        {
            get => _partSyncRequest;
            set => SetProperty( ref _partSyncRequest, value );
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty( ref _isBusy, value );
        }

        /// <summary>
        /// Created on first access and reused afterwards, so every binding sees the same instance.
        /// </summary>
        public DelegateCommand BeginPartSyncCommand => _beginPartSyncCommand ?? ( _beginPartSyncCommand = new DelegateCommand( BeginPartSync ) );

        /// <summary>
        /// Declared async void so the command can call it directly; no caller can observe its
        /// exceptions, so they are all caught here.
        /// </summary>
        private async void BeginPartSync()
        {
            try
            {
                IsBusy = true;
                // Copies each bound flag into a new API request along with the vendor id taken
                // from navigation.
                PartSyncResponse response = await _apiClient.Parts.SyncPredefinedPartsToUserCatalogAsync( new PartSyncRequest
                                                                                                          {
                                                                                                              VendorId = vendorId,
                                                                                                              InsertMissing = PartSyncRequest.InsertMissing,
                                                                                                              UpdateExisting = PartSyncRequest.UpdateExisting,
                                                                                                              UpdatePrices = PartSyncRequest.UpdatePrices,
                                                                                                              UpdateMultipliers = PartSyncRequest.UpdateMultipliers,
                                                                                                              UpdateOtherFields = PartSyncRequest.UpdateOtherFields
                                                                                                          } );

                // Invalidates the cache only when the server changed something: 0 inserted and 3
                // updated still invalidates, while 0 and 0 does not.
                if( response.PartsInserted > 0 || response.PartsUpdated > 0 )
                    _partCacheClient.Invalidate();

                WindowManager.GoBack();
            }
            catch( Exception e )
            {
                // An exception thrown by the call or by the invalidation skips GoBack, so the
                // window stays open.
                _errorLogger.Catch( e, true );
            }
            finally
            {
                // Runs after both success and failure, so the busy state is always cleared.
                IsBusy = false;
            }
        }
        public DelegateCommand CancelCommand => _cancelCommand ?? ( _cancelCommand = new DelegateCommand( Cancel ) );
        private void Cancel()
        {
            WindowManager.GoBack();
        }

        public void OnNavigatedTo( NavigationContext navigationContext )
        {
            vendorId = navigationContext.Parameters.GetValue<string>("vendorId");
        }

        public bool IsNavigationTarget( NavigationContext navigationContext )
        {
            // Returning true lets navigation reuse this instance, so the next OnNavigatedTo
            // overwrites vendorId.
            return true;
        }

        public void OnNavigatedFrom( NavigationContext navigationContext )
        {

        }

    }

    /// <summary>
    /// Bindable option flags for one sync request; each setter raises change notification only when
    /// its value changes.
    /// </summary>
    public class PartSyncRequestViewModel : BindableBase
    {
        private bool _insertMissing;
        private bool _updateExisting;
        private bool _updatePrices;
        private bool _updateMultipliers;
        private bool _updateOtherFields;

        public bool InsertMissing
        {
            get => _insertMissing;
            set => SetProperty( ref _insertMissing, value );
        }

        public bool UpdateExisting
        {
            get => _updateExisting;
            set => SetProperty( ref _updateExisting, value );
        }

        public bool UpdatePrices
        {
            get => _updatePrices;
            set => SetProperty( ref _updatePrices, value );
        }

        public bool UpdateMultipliers
        {
            get => _updateMultipliers;
            set => SetProperty( ref _updateMultipliers, value );
        }

        public bool UpdateOtherFields
        {
            get => _updateOtherFields;
            set => SetProperty( ref _updateOtherFields, value );
        }
    }
}
