/*
 * A view model for a tabbed window that shows parts pickers, finish lists and an optional profile
 * import view, each hosted in a named region. Open requests arrive either as the "request"
 * navigation parameter or through RequestOpenPartsWindowEvent. They are held as pending until the
 * view is loaded and its regions exist, and are then applied by loading the catalog and job
 * pickers, choosing a tab and optionally expanding finishes. Cached job and vendor ids let each
 * region skip reloading when its content would not change, and job open and close events keep the
 * job tab current. Leaving the window first asks any unsaved-edit guards in the finishes regions,
 * and the profile import view loads on demand through a command that first loads its extension.
 */
using System;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Finishes;
using FendeVio.UI.Common.Prism;
using CalvaVex.MVVM.Dialogs;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Hosts five regions (job parts, catalog parts, profile import, job finishes, catalog
    /// finishes) and applies open requests only after the view is loaded and every region exists.
    /// </summary>
    public class PartsWindowViewModel : BindableBase, INavigationAware, IConfirmNavigationRequest, IRegionManagerAware, IWindowManagerAware, IStaysInteractiveDuringModalDialogs
    {
        /// <summary>
        /// These names are looked up in RegionManager.Regions; until a region exists under each of
        /// them, RegionsReady returns false and the region helpers return early.
        /// </summary>
        public const string JobRegionName = "PartsWindowJobRegion";
        public const string CatalogRegionName = "PartsWindowCatalogRegion";
        public const string ProfileImportRegionName = "PartsWindowProfileImportRegion";
        public const string JobFinishesRegionName = "PartsWindowJobFinishesRegion";
        public const string CatalogFinishesRegionName = "PartsWindowCatalogFinishesRegion";

        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;
        private readonly IExtensionService _extensionService;
        private readonly IMessageDialog _messageDialog;

        private string _title = "Parts and Finishes";
        /// <summary>
        /// Changing the tab while finishes are expanded loads the finishes that belong to the newly
        /// visible tab.
        /// </summary>
        private int _selectedTabIndex;
        private bool _hasOpenJob;
        private bool _isProfileImportTabVisible;
        private bool _isProfileImportViewportLoaded;
        private bool _isProfileImportLoading;
        private bool _viewLoaded;
        /// <summary>
        /// Counts ContextIdle retries in TryApplyPending; it is reset when a new request arrives
        /// and after a request is applied.
        /// </summary>
        private int _regionRetries;
        /// <summary>
        /// Holds only the latest request, so a newer request replaces one that has not been applied
        /// yet.
        /// </summary>
        private RequestOpenPartsWindowEventArgs _pendingRequest;
        /// <summary>
        /// Cache key compared with the current job id to skip reloading the job picker; setting it
        /// to null forces the next EnsureJobTab to reload.
        /// </summary>
        private string _loadedJobId;
        /// <summary>
        /// Cache key for the job finishes region, cleared with the job tab so a later job reloads
        /// its finishes.
        /// </summary>
        private string _loadedJobFinishesId;
        /// <summary>
        /// Set only by EnsureCatalogTab, just before the picker navigation is requested; also the
        /// first fallback vendor for catalog finishes and the profile import view.
        /// </summary>
        private string _catalogVendorId;
        /// <summary>
        /// Assigned only from a profile import request with a non-blank vendor, and OnNavigatedFrom
        /// does not clear it, so it carries over to later navigations.
        /// </summary>
        private string _profileImportVendorId;
        /// <summary>
        /// The file name and bytes are held together until a profile import navigation succeeds or
        /// the window is navigated away from.
        /// </summary>
        private string _pendingProfileImportFileName;
        private byte[] _pendingProfileImportDocumentBytes;
        /// <summary>
        /// Vendor whose finishes fill the catalog finishes region; WouldReplaceCatalogFinishes
        /// compares a requested vendor against it.
        /// </summary>
        private string _catalogFinishesVendorId;
        /// <summary>
        /// Starts collapsed, so no finishes region is loaded until finishes are expanded or a
        /// request asks for them.
        /// </summary>
        private bool _isFinishesCollapsed = true;
        private DelegateCommand _loadProfileImportViewportCommand;

        public PartsWindowViewModel( IAppService appService, IEventAggregator eventAggregator, IErrorLogger errorLogger,
            IExtensionService extensionService, IMessageDialog messageDialog )
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
            _extensionService = extensionService;
            _messageDialog = messageDialog;

            // Both managers start null and must be assigned from outside; until RegionManager is
            // set, no region work happens and pending requests keep waiting.
            this.RegionManager = null;
            this.WindowManager = null;
        }

        public IRegionManager RegionManager { get; set; }
        public IWindowManager WindowManager { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty( ref _title, value );
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the current
                // index again triggers no finishes reload.
                if( !SetProperty( ref _selectedTabIndex, value ) )
                    return;

                if( !IsFinishesCollapsed )
                    EnsureVisibleFinishes();
            }
        }

        public bool HasOpenJob
        {
            get => _hasOpenJob;
            set => SetProperty( ref _hasOpenJob, value );
        }

        public bool IsProfileImportTabVisible
        {
            get => _isProfileImportTabVisible;
            private set => SetProperty( ref _isProfileImportTabVisible, value );
        }

        public bool IsProfileImportViewportLoaded
        {
            get => _isProfileImportViewportLoaded;
            private set => SetProperty( ref _isProfileImportViewportLoaded, value );
        }

        /// <summary>
        /// Private, but it still raises change notification, which the command's ObservesProperty
        /// needs to re-evaluate CanExecute.
        /// </summary>
        private bool IsProfileImportLoading
        {
            get => _isProfileImportLoading;
            set => SetProperty( ref _isProfileImportLoading, value );
        }

        public bool IsFinishesCollapsed
        {
            get => _isFinishesCollapsed;
            set
            {
                if( !SetProperty( ref _isFinishesCollapsed, value ) )
                    return;

                // Only expanding loads finishes; collapsing leaves the loaded finish views in
                // place.
                if( value == false )
                    EnsureVisibleFinishes();
            }
        }

        public bool IsNavigationTarget( NavigationContext navigationContext )
        {
            // Returning true makes the region reuse this instance for every navigation, which is
            // why OnNavigatedTo re-subscribes each time.
            return true;
        }

        /// <summary>
        /// Unsubscribing first keeps repeated navigation to this view from stacking duplicate event
        /// handlers.
        /// </summary>
        public void OnNavigatedTo( NavigationContext navigationContext )
        {
            try
            {
                Unsubscribe();
                // Extension availability is read again on every navigation, and again in
                // ApplyOpenRequest, rather than once at construction.
                RefreshProfileImportTabVisibility();

                // ThreadOption.UIThread runs the handlers on the UI thread, where they change
                // bound properties and region contents.
                _eventAggregator.GetEvent<RequestOpenPartsWindowEvent>().Subscribe( OnRequestOpen, ThreadOption.UIThread );
                _eventAggregator.GetEvent<JobOpenedEvent>().Subscribe( OnJobOpened, ThreadOption.UIThread );
                _eventAggregator.GetEvent<JobClosedEvent>().Subscribe( OnJobClosed, ThreadOption.UIThread );

                // The parameter is optional; when it is absent, a request received earlier through
                // the event stays pending.
                if( navigationContext.Parameters.ContainsKey( "request" ) &&
                    navigationContext.Parameters["request"] is RequestOpenPartsWindowEventArgs request )
                    _pendingRequest = request;

                // Applies at once only if the view has already loaded; otherwise OnViewLoaded
                // retries.
                TryApplyPending();
            }
            catch( Exception ex )
            {
                _errorLogger.Catch( ex );
            }
        }

        /// <summary>
        /// A finishes view with unsaved edits can block closing. When its prompt completes
        /// synchronously, the answer is returned at once. Otherwise navigation is refused now, and
        /// the window closes later only if the prompt resolves to true.
        /// </summary>
        public void ConfirmNavigationRequest( NavigationContext navigationContext, Action<bool> continuationCallback )
        {
            // When the application is closing without prompts, the unsaved-edit guards are skipped
            // entirely.
            if( _appService.IsClosingWithoutAsking )
            {
                continuationCallback( true );
                return;
            }

            // Job finishes are asked before catalog finishes, and the first refusal ends the
            // check.
            var leave = ConfirmLeaveFinishesAsync( JobFinishesRegionName, CatalogFinishesRegionName );
            if( leave.IsCompleted )
            {
                // Result is read only after IsCompleted, so it does not block the UI thread.
                continuationCallback( leave.Result );
                return;
            }

            // For example, while a prompt is still open the close is refused here; if the user
            // then chooses to leave, the task becomes true and CloseAfterSaveAsync calls GoBack.
            continuationCallback( false );
            _ = CloseAfterSaveAsync( leave );
        }

        /// <summary>
        /// Clearing every region and the held document bytes keeps a later navigation from showing
        /// stale views or re-importing an old file.
        /// </summary>
        public void OnNavigatedFrom( NavigationContext navigationContext )
        {
            // Unsubscribing stops job and request events from reaching this instance while the
            // view is not shown.
            Unsubscribe();
            RemoveRegionViews( JobRegionName );
            RemoveRegionViews( CatalogRegionName );
            RemoveRegionViews( ProfileImportRegionName );
            // Resetting both flags re-enables the load command for the next visit, because the
            // profile import region was just emptied.
            IsProfileImportViewportLoaded = false;
            IsProfileImportLoading = false;
            _pendingProfileImportFileName = null;
            _pendingProfileImportDocumentBytes = null;
            RemoveRegionViews( JobFinishesRegionName );
            RemoveRegionViews( CatalogFinishesRegionName );
        }

        public void OnViewLoaded()
        {
            // This flag is not reset in OnNavigatedFrom, so after the first load later requests
            // can apply without waiting for another load.
            _viewLoaded = true;
            TryApplyPending();
        }

        /// <summary>
        /// Created once on first access; ObservesProperty raises CanExecuteChanged whenever either
        /// flag changes, which enables or disables the tab's button.
        /// </summary>
        public DelegateCommand LoadProfileImportViewportCommand =>
            _loadProfileImportViewportCommand ?? ( _loadProfileImportViewportCommand = new DelegateCommand( LoadProfileImportViewport, CanLoadProfileImportViewport )
                .ObservesProperty( () => IsProfileImportViewportLoaded )
                .ObservesProperty( () => IsProfileImportLoading ) );

        private bool CanLoadProfileImportViewport()
        {
            return !IsProfileImportViewportLoaded && !IsProfileImportLoading;
        }

        /// <summary>
        /// The tab's button stays disabled while loading, and the flag is reset on every early exit
        /// so the command can run again.
        /// </summary>
        private async void LoadProfileImportViewport()
        {
            // The check is repeated so that a call arriving while a load is already in progress
            // returns at once.
            if( !CanLoadProfileImportViewport() )
                return;

            try
            {
                IsProfileImportLoading = true;
                // On success the loading flag stays true until NavigateProfileImport clears it,
                // either in its navigation callback or on its early exit.
                if( !await EnsureFabricateExtensionLoadedAsync() )
                {
                    IsProfileImportLoading = false;
                    return;
                }

                NavigateProfileImport();
            }
            catch( Exception ex )
            {
                IsProfileImportLoading = false;
                _errorLogger.Catch( ex );
            }
        }

        private void Unsubscribe()
        {
            // Unsubscribing by the same method delegates removes the handlers that OnNavigatedTo
            // added.
            _eventAggregator.GetEvent<RequestOpenPartsWindowEvent>().Unsubscribe( OnRequestOpen );
            _eventAggregator.GetEvent<JobOpenedEvent>().Unsubscribe( OnJobOpened );
            _eventAggregator.GetEvent<JobClosedEvent>().Unsubscribe( OnJobClosed );
        }

        private void OnRequestOpen( RequestOpenPartsWindowEventArgs request )
        {
            _pendingRequest = request;
            // A new request gets a fresh retry budget, even if an earlier one gave up.
            _regionRetries = 0;
            TryApplyPending();
        }

        private void OnJobOpened( Job job )
        {
            try
            {
                // Clearing the cached id forces a picker reload even when the reopened job has the
                // same id.
                _loadedJobId = null;
                EnsureJobTab();
            }
            catch( Exception ex )
            {
                _errorLogger.Catch( ex );
            }
        }

        private void OnJobClosed()
        {
            try
            {
                ClearJobTab();
            }
            catch( Exception ex )
            {
                _errorLogger.Catch( ex );
            }
        }

        /// <summary>
        /// Regions appear only after the view's template is applied, so a request waits for both
        /// the loaded view and all five regions. It retries at ContextIdle priority. The counter is
        /// checked before it increments, so about seven attempts run before the request is left
        /// pending without being applied.
        /// </summary>
        private void TryApplyPending()
        {
            // Called from navigation, view load, the request event and its own retries; it does
            // nothing until the view is loaded and a request is waiting.
            if( !_viewLoaded || _pendingRequest is null )
                return;

            if( !RegionsReady() )
            {
                // Post-increment compares the old value: counts 0 through 5 each schedule a retry,
                // and the call that sees 6 gives up and leaves the request pending.
                if( _regionRetries++ > 5 )
                    return;

                // If Application.Current is null, no retry is scheduled and the request simply
                // stays pending.
                System.Windows.Application.Current?.Dispatcher.BeginInvoke( new Action( TryApplyPending ), System.Windows.Threading.DispatcherPriority.ContextIdle );
                return;
            }

            var request = _pendingRequest;
            // The request is cleared before it is applied, so a re-entrant call cannot apply it
            // twice.
            _pendingRequest = null;
            _regionRetries = 0;
            ApplyOpenRequest( request );
        }

        private bool RegionsReady()
        {
            // All five regions must exist; a missing RegionManager counts as not ready.
            return RegionManager != null &&
                   RegionManager.Regions.ContainsRegionWithName( JobRegionName ) &&
                   RegionManager.Regions.ContainsRegionWithName( CatalogRegionName ) &&
                   RegionManager.Regions.ContainsRegionWithName( ProfileImportRegionName ) &&
                   RegionManager.Regions.ContainsRegionWithName( JobFinishesRegionName ) &&
                   RegionManager.Regions.ContainsRegionWithName( CatalogFinishesRegionName );
        }

        /// <summary>
        /// Tab indexes are fixed: 0 is job parts, 1 is catalog, 2 is profile import.
        /// </summary>
        private async void ApplyOpenRequest( RequestOpenPartsWindowEventArgs request )
        {
            try
            {
                // Visibility is refreshed first because the profile import branch below depends on
                // it.
                RefreshProfileImportTabVisibility();

                // The vendor and document are remembered before any tab is loaded, so
                // NavigateProfileImport can use them later.
                if( request.Tab == PartsWindowTab.ProfileImport )
                    RememberProfileImportRequest( request );

                if( request.Tab == PartsWindowTab.Catalog && !string.IsNullOrEmpty( request.VendorId ) )
                {
                    // Switching the catalog to another vendor would discard catalog finish edits.
                    // If the user declines, finishes are expanded so the unsaved work stays
                    // visible.
                    var blocked = WouldReplaceCatalogFinishes( request.VendorId ) &&
                        !await ConfirmLeaveFinishesAsync( CatalogFinishesRegionName );
                    if( blocked )
                    {
                        IsFinishesCollapsed = false;
                        return;
                    }

                    // Reached only when the catalog finishes hold no view, already belong to this
                    // vendor, or the user agreed to leave them.
                    EnsureCatalogTab( request.VendorId );
                }
                else if( string.IsNullOrEmpty( _catalogVendorId ) )
                {
                    // With no catalog vendor loaded yet, the job's vendor is used first and the
                    // request's vendor only as a fallback.
                    var catalogVendorId = _appService.Job?.Vendor?.Id ?? _appService.Job?.VendorId ?? request.VendorId;
                    if( !string.IsNullOrEmpty( catalogVendorId ) )
                        EnsureCatalogTab( catalogVendorId );
                }

                // The job tab is checked on every request, so a job opened or closed since the
                // last request is picked up here.
                EnsureJobTab();

                if( request.Tab == PartsWindowTab.ProfileImport && IsProfileImportTabVisible )
                {
                    // A profile import request selects tab 2 only while the tab is visible;
                    // otherwise it falls through to the job and catalog selection below.
                    SelectedTabIndex = 2;
                    // An already loaded viewport receives a newly requested document at once;
                    // otherwise the document waits for the load command.
                    if( IsProfileImportViewportLoaded && HasPendingProfileImportDocument() )
                        NavigateProfileImport();

                    return;
                }

                // With no open job, every request maps to index 1 here, matching where ClearJobTab
                // will have moved the selection beforehand.
                SelectedTabIndex = request.Tab == PartsWindowTab.Catalog || !HasOpenJob ? 1 : 0;
                if( request.Tab == PartsWindowTab.Job && HasOpenJob )
                    SelectedTabIndex = 0;

                // Expanding after the tab is chosen makes the setter load the finishes for the
                // final tab.
                if( request.ExpandFinishes )
                    IsFinishesCollapsed = false;
            }
            catch( Exception ex )
            {
                _errorLogger.Catch( ex );
            }
        }

        /// <summary>
        /// Reloads the job picker only when the job id changes or the region is empty; otherwise it
        /// keeps the existing view and its state.
        /// </summary>
        private void EnsureJobTab()
        {
            var job = _appService.Job;
            // The vendor comes from the job's Vendor object first, then from its VendorId.
            var vendorId = job?.Vendor?.Id ?? job?.VendorId;
            // A job without a vendor is handled like no job, because the picker cannot load
            // without one.
            if( job is null || string.IsNullOrEmpty( vendorId ) )
            {
                ClearJobTab();
                return;
            }

            HasOpenJob = true;
            // The same job with a view already present keeps that view and its state, and only the
            // finishes are refreshed.
            if( _loadedJobId == job.Id && RegionHasView( JobRegionName ) )
            {
                if( !IsFinishesCollapsed )
                    EnsureVisibleFinishes();

                return;
            }

            _loadedJobId = job.Id;
            // The cache id is updated before navigation, so a later call with the same job skips
            // the reload while the region holds a view.
            ReloadPicker( JobRegionName, vendorId, PartsPickerMode.JobPartsViewer );

            if( !IsFinishesCollapsed )
                EnsureVisibleFinishes();
        }

        private void EnsureCatalogTab( string vendorId )
        {
            // With an empty vendor nothing changes, and any existing catalog view stays.
            if( string.IsNullOrEmpty( vendorId ) )
                return;

            // Same vendor with a view present keeps the existing catalog picker.
            if( _catalogVendorId == vendorId && RegionHasView( CatalogRegionName ) )
            {
                if( !IsFinishesCollapsed )
                    EnsureVisibleFinishes();

                return;
            }

            _catalogVendorId = vendorId;
            ReloadPicker( CatalogRegionName, vendorId, PartsPickerMode.CatalogViewer );

            if( !IsFinishesCollapsed )
                EnsureVisibleFinishes();
        }

        private void ClearJobTab()
        {
            // Both cache ids are cleared along with the regions, so reopening any job rebuilds the
            // job picker and its finishes.
            HasOpenJob = false;
            _loadedJobId = null;
            _loadedJobFinishesId = null;
            RemoveRegionViews( JobRegionName );
            RemoveRegionViews( JobFinishesRegionName );

            // Tab 0 shows nothing once the job is cleared, so the selection moves to the catalog.
            if( SelectedTabIndex == 0 )
                SelectedTabIndex = 1;
        }

        private void ReloadPicker( string regionName, string vendorId, PartsPickerMode mode )
        {
            if( string.IsNullOrEmpty( vendorId ) )
                return;

            // Without the region nothing is removed or navigated, so the existing view stays.
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( regionName ) )
                return;

            // Old views are removed first so the region holds only the newly requested picker.
            RemoveRegionViews( regionName );

            var parameters = new NavigationParameters();
            parameters.Add( "request", new PartsPickerRequest( vendorId, mode ) );
            RegionManager.RequestNavigate( regionName, "PartsPickerView", parameters );
        }

        /// <summary>
        /// Only the finishes matching the visible tab are loaded: the job's finishes on tab 0 with
        /// an open job, and otherwise the catalog vendor's.
        /// </summary>
        private void EnsureVisibleFinishes()
        {
            // Job finishes apply only when a job is open and tab 0 is showing; every other tab
            // uses catalog finishes.
            if( HasOpenJob && SelectedTabIndex == 0 )
            {
                var jobId = _appService.Job?.Id;
                if( !string.IsNullOrEmpty( jobId ) )
                    EnsureJobFinishes( jobId );

                return;
            }

            // The order here is the loaded catalog vendor, then the job's Vendor object, then its
            // VendorId, which differs from the job-first order ApplyOpenRequest uses.
            var catalogVendorId = _catalogVendorId ?? _appService.Job?.Vendor?.Id ?? _appService.Job?.VendorId;
            if( !string.IsNullOrEmpty( catalogVendorId ) )
                EnsureCatalogFinishes( catalogVendorId );
        }

        private void EnsureJobFinishes( string jobId )
        {
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( JobFinishesRegionName ) )
                return;

            // The same job with a finishes view already present is left untouched.
            if( _loadedJobFinishesId == jobId && RegionHasView( JobFinishesRegionName ) )
                return;

            // The id is cached before navigation is requested, as with the pickers.
            _loadedJobFinishesId = jobId;
            ReloadFinishes( JobFinishesRegionName, new FinishListNavigationRequest( true ) );
        }

        private void EnsureCatalogFinishes( string vendorId )
        {
            if( string.IsNullOrEmpty( vendorId ) )
                return;

            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( CatalogFinishesRegionName ) )
                return;

            // The same vendor with a view already present keeps the existing finish list.
            if( _catalogFinishesVendorId == vendorId && RegionHasView( CatalogFinishesRegionName ) )
                return;

            _catalogFinishesVendorId = vendorId;
            ReloadFinishes( CatalogFinishesRegionName, new FinishListNavigationRequest( vendorId ) );
        }

        private void ReloadFinishes( string regionName, FinishListNavigationRequest request )
        {
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( regionName ) )
                return;

            RemoveRegionViews( regionName );

            var parameters = new NavigationParameters();
            parameters.Add( "request", request );
            RegionManager.RequestNavigate( regionName, "FinishesView", parameters );
        }

        private bool RegionHasView( string regionName )
        {
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( regionName ) )
                return false;

            // Any view in the region counts, whether or not it has finished loading.
            return RegionManager.Regions[regionName].Views.Any();
        }

        private bool WouldReplaceCatalogFinishes( string vendorId )
        {
            // For example, with catalog finishes loaded for vendor "A", a request for "B" returns
            // true and prompts; an empty region returns false and nothing is asked.
            return RegionHasView( CatalogFinishesRegionName ) &&
                   !string.Equals( _catalogFinishesVendorId, vendorId, StringComparison.Ordinal );
        }

        /// <summary>
        /// On an exception, leaving is allowed (true), so a failing guard cannot trap the user in
        /// the window.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ConfirmLeaveFinishesAsync( params string[] regionNames )
        {
            try
            {
                // Regions are asked in the order given, and a missing region is skipped as if it
                // had nothing unsaved.
                foreach( var regionName in regionNames )
                {
                    if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( regionName ) )
                        continue;

                    // ToList snapshots the views so the region can change while each prompt is
                    // awaited.
                    foreach( var guard in RegionManager.Regions[regionName].Views.OfType<IUnsavedEditGuard>().ToList() )
                    {
                        // Each guard's prompt is awaited in turn, and the first false stops the
                        // loop and keeps the user in place.
                        if( !await guard.ConfirmLeaveAsync() )
                            return false;
                    }
                }

                return true;
            }
            catch( Exception ex )
            {
                _errorLogger.Catch( ex );
                return true;
            }
        }

        private async System.Threading.Tasks.Task CloseAfterSaveAsync( System.Threading.Tasks.Task<bool> leave )
        {
            // Awaits the same task that ConfirmNavigationRequest started; GoBack runs only on
            // true, and does nothing when WindowManager is null.
            if( await leave )
                WindowManager?.GoBack();
        }

        private void RemoveRegionViews( string regionName )
        {
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( regionName ) )
                return;

            var region = RegionManager.Regions[regionName];
            // The views are copied with ToList because Remove changes the collection being
            // enumerated.
            foreach( var view in region.Views.ToList() )
                region.Remove( view );
        }

        private void RefreshProfileImportTabVisibility()
        {
            // The tab is shown when the extension is available, even if it is not loaded yet;
            // loading happens later through the command.
            IsProfileImportTabVisible = _extensionService.IsExtensionAvailable( "fendevio.fabricate" );
        }

        private void RememberProfileImportRequest( RequestOpenPartsWindowEventArgs request )
        {
            // A blank vendor keeps any vendor remembered from an earlier request.
            if( !string.IsNullOrWhiteSpace( request.VendorId ) )
                _profileImportVendorId = request.VendorId;

            var documentBytes = request.ProfileImportDocumentBytes;
            // The document is kept only when both the bytes and the file name are present;
            // otherwise any earlier pending document is kept.
            if( documentBytes is { Length: > 0 } && !string.IsNullOrWhiteSpace( request.ProfileImportFileName ) )
            {
                _pendingProfileImportDocumentBytes = documentBytes;
                _pendingProfileImportFileName = request.ProfileImportFileName;
            }
        }

        private bool HasPendingProfileImportDocument()
        {
            var documentBytes = _pendingProfileImportDocumentBytes;
            // Reads the field into a local before the length check, and reports a document only
            // when both the bytes and the name are present.
            return documentBytes is { Length: > 0 } && !string.IsNullOrWhiteSpace( _pendingProfileImportFileName );
        }

        private async System.Threading.Tasks.Task<bool> EnsureFabricateExtensionLoadedAsync()
        {
            // An extension that is already loaded returns true without looking up discovered
            // extensions.
            if( _extensionService.IsExtensionLoaded( "fendevio.fabricate" ) )
                return true;

            var extensions = _extensionService.GetDiscoveredExtensions();
            // An extension that was not discovered, and one whose load returns false, both show
            // the same message and return false.
            if( !extensions.TryGetValue( "fendevio.fabricate", out var extension ) ||
                !await _extensionService.LoadExtensionAsync( extension ) )
            {
                _messageDialog.ShowMessage( "The Fabrication extension failed to load.", "Fabrication unavailable" );
                return false;
            }

            return true;
        }

        private void NavigateProfileImport()
        {
            // Clearing the loading flag here re-enables the command when the region does not
            // exist.
            if( RegionManager is null || !RegionManager.Regions.ContainsRegionWithName( ProfileImportRegionName ) )
            {
                IsProfileImportLoading = false;
                return;
            }

            var parameters = new NavigationParameters();
            // Vendor precedence is the profile import request, then the catalog, then the open
            // job.
            var vendorId = _profileImportVendorId ?? _catalogVendorId ?? _appService.Job?.Vendor?.Id ?? _appService.Job?.VendorId;
            // A blank vendor is left out of the parameters rather than passed as empty.
            if( !string.IsNullOrWhiteSpace( vendorId ) )
                parameters.Add( "profileImportVendorId", vendorId );

            // The document travels only when both the bytes and the file name are held.
            if( HasPendingProfileImportDocument() )
            {
                parameters.Add( "profileImportDocumentBytes", _pendingProfileImportDocumentBytes );
                parameters.Add( "profileImportDocumentFileName", _pendingProfileImportFileName );
            }

            // The pending document is dropped only after a successful navigation, so a failed
            // attempt can retry with the same file.
            RegionManager.RequestNavigate( ProfileImportRegionName, "ProfileImportView", result =>
            {
                // The loading flag is cleared on every outcome, so the command can run again after
                // a failure.
                IsProfileImportLoading = false;
                // Result is a nullable bool, so both false and null count as failure here.
                if( result.Result == true )
                {
                    _pendingProfileImportFileName = null;
                    _pendingProfileImportDocumentBytes = null;
                    IsProfileImportViewportLoaded = true;
                }
                else if( result.Error is not null )
                {
                    // An error from navigation is logged without a dialog; a failure with no error
                    // shows a message instead.
                    _errorLogger.Catch( result.Error );
                }
                else
                {
                    _messageDialog.ShowMessage( "The profile import view failed to open.", "Profile Import" );
                }
            }, parameters );
        }
    }
}
