/*
 * View model for the job alerts pane. Opening builds grid rows from the error service's job
 * errors, labels each row with its elevation, marks rows whose code is in the job's silenced
 * codes, and subscribes to ErrorsChangedEvent. The context menu calls SilenceUnsilenceCommand,
 * which toggles the rows for a code, updates the job's silenced list, saves the job through the
 * API client, and publishes ErrorsChangedEvent. That event triggers RefreshErrors, which rebuilds
 * the rows from the saved state.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Errors
{
    public class ErrorListViewModel : BindableBase, INavigationAware,
        IDocumentPaneModel, IWindowManagerAware, IToasterAware, IRegionManagerAware
    {
        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        #endregion

        #region IWindowManagerAware

        public IWindowManager WindowManager { get; set; }

        #endregion

        #region IRegionManagerAware

        public IRegionManager RegionManager { get; set; }

        #endregion

        #region IToasterAware

        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        #endregion

        #region fields
        readonly IErrorListService _elevationValidationService;
        readonly IAppService _appService;
        readonly IErrorLogger _errorLogger;
        readonly IApiClient _apiClient;
        readonly IEventAggregator _eventAggregator;

        ObservableCollection<ValidationErrorRow> _errorList = new ObservableCollection<ValidationErrorRow>();
        ValidationErrorRow _selectedError;
        List<RadMenuItem> _contextMenuItems;

        DelegateCommand<string> _silenceUnsilenceCommand;

        #endregion

        #region properties
        public string Title { get; set; } = "Job Alerts!";

        public List<string> SilencedCodes { get; set; } = new List<string>();

        public ObservableCollection<ValidationErrorRow> ErrorList
        {
            get { return this._errorList; }
            set
            {
                // ErrorListCount is derived from this collection, so it is raised by hand when the
                // list is replaced; adding or removing items in place does not raise it.
                SetProperty(ref _errorList, value);
                RaisePropertyChanged(nameof(ErrorListCount));
            }
        }

        public ValidationErrorRow SelectedError
        {
            get => _selectedError;
            set => SetProperty(ref _selectedError, value);
        }

        public int ErrorListCount => ErrorList?.Count ?? 0;

        public List<RadMenuItem> ContextMenuItems
        {
            get => _contextMenuItems;
            set => SetProperty(ref _contextMenuItems, value);
        }



        #endregion

        #region constructor


        public ErrorListViewModel(
            IErrorListService elevationValidationService,
            IAppService appService,
            IErrorLogger errorLogger,
            IApiClient apiClient,
            IEventAggregator eventAggregator)
        {
            this._elevationValidationService = elevationValidationService;
            this._appService = appService;
            this._errorLogger = errorLogger;
            this._apiClient = apiClient;
            this._eventAggregator = eventAggregator;
        }

        #endregion

        #region command

        /// <summary>
        /// Created lazily on first access and reused afterwards, so every menu item shares one
        /// command instance.
        /// </summary>
        public DelegateCommand<string> SilenceUnsilenceCommand =>
            _silenceUnsilenceCommand ?? (_silenceUnsilenceCommand = new DelegateCommand<string>(SilenceUnsilenceErrorCode));

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions; everything is caught
        /// and reported below.
        /// </summary>
        public async void SilenceUnsilenceErrorCode(string code)
        {
            try
            {
                if (this._appService?.Job == null) return;

                // The rows are toggled locally using the argument as passed, before the null
                // fallback further down.
                if (this.ErrorList.Any(ErrorList => ErrorList.Code == code))
                {
                    foreach (var row in this.ErrorList.Where(ErrorList => ErrorList.Code == code))
                    {
                        if (row.Silenced)
                        {
                            row.Silenced = false;
                            // Unsilencing restores the row's original severity, which Severity
                            // still holds.
                            row.GridSeverity = row.Severity;
                        }
                        else
                        {
                            row.Silenced = true;
                            row.GridSeverity = ErrorSeverity.Silenced;
                        }
                    }

                    // Silenced is a plain property that raises no change notification, so the
                    // whole list is notified after the in-place changes.
                    RaisePropertyChanged(nameof(ErrorList));
                }
                
                // The menu items set no CommandParameter, so the command receives null and the
                // code comes from SelectedError; with neither present, nothing is saved.
                if (code == null && SelectedError != null)
                {
                    code = SelectedError.Code;
                }
                else if(code == null && SelectedError == null)
                {
                    return;
                }  

                // The job's silenced list is the stored state; if it is null the method returns
                // without saving, even though rows may already have been toggled.
                var silencedCodes = this._appService.Job.SilencedCodes;

                if (silencedCodes == null)
                {
                    return;
                }

                // Toggles membership: a code already in the list is removed, and any other code is
                // added.
                if(silencedCodes.Contains(code))
                {
                    silencedCodes.Remove(code);
                }
                else
                {
                    silencedCodes.Add(code);
                }

                // Sends the whole job through the patch client; a failure here lands in the catch,
                // where it is logged and shown as a quick toast.
                await this._apiClient.JobPatchClient.UpdateJob(this._appService.Job);

                // Opening subscribed RefreshErrors to this event, so the grid is rebuilt from the
                // service and the updated silenced codes.
                this._eventAggregator.GetEvent<ErrorListService.ErrorsChangedEvent>().Publish();
            }
            catch (Exception e)
            {
                _errorLogger.Catch2( e);
                this.QuickToaster.ShowError(e.Message);
            }
        }

        #endregion

        #region menu
        /// <summary>
        /// Builds the context menu for a row. A row with Error severity, or an item that is not a
        /// row, gets an empty list. Any other severity gets one item whose header depends on
        /// whether the row is currently silenced.
        /// </summary>
        internal void LoadContextMenuForItem(object selectedItems)
        {
            ValidationErrorRow? errorRow = selectedItems as ValidationErrorRow;
            List<RadMenuItem> items = new();

            if (errorRow != null)
            {

                if(errorRow.Severity != ErrorSeverity.Error)
                {
                    if (errorRow.Silenced)
                    {
                        items.Add(new RadMenuItem
                        {
                            Header = "Undo this warning codes silence",
                            Command = this.SilenceUnsilenceCommand
                        });
                    }
                    else
                    {

                        items.Add(new RadMenuItem
                        {
                            Header = "Silence this warning code",
                            Command = this.SilenceUnsilenceCommand
                        });
                    }
                }

            }


            // Always assigns a new list, so the bound menu is replaced rather than changed in
            // place.
            this.ContextMenuItems = items;
        }


        #endregion

        #region internals

        /// <summary>
        /// Rebuilds ErrorList from scratch. With no loaded job it sets an empty list, even though
        /// the service errors were already read.
        /// </summary>
        void RefreshErrors()
        {
            var errors = this._elevationValidationService.JobErrors.ToList();
            var job = this._appService.Job;
            if (job == null)
            {
                this.ErrorList = new ObservableCollection<ValidationErrorRow>();
                return;
            }

            // ToDictionary throws if two elevations share an Id; when called from Opening, that
            // exception is logged by its catch.
            var elevationIdsToElevations = job.Elevations.ToDictionary(e => e.Id);

            var dataErrorList = errors.Select(e => 
                {
                    // For example, an error with no ElevationId shows "N/A", and one whose id
                    // matches no elevation in the job shows "<Ref Error>".
                    if (e.ElevationId == null) return new ValidationErrorRow(e, "N/A");
                    if (!elevationIdsToElevations.TryGetValue(e.ElevationId, out var elevation)) return new ValidationErrorRow(e, "<Ref Error>");
                    return new ValidationErrorRow(e, Elevation.GetMarkAndDescription(elevation));
                }
            ).ToList();

            var silenceCodes = _appService?.Job?.SilencedCodes;
            
            

            if (silenceCodes != null)
            {
                // Matching rows keep their original Severity and only change GridSeverity, so
                // unsilencing can restore it.
                if(dataErrorList.Any(e => silenceCodes.Contains(e.Code)))
                {
                    foreach(var row in dataErrorList.Where(e => silenceCodes.Contains(e.Code)))
                    {
                        row.Silenced = true;
                        row.GridSeverity = ErrorSeverity.Silenced;
                    }
                }
                
            }

            // Rows are ordered by the ascending enum value of GridSeverity, so where silenced rows
            // land depends on that enum's values.
            this.ErrorList = new ObservableCollection<ValidationErrorRow>(dataErrorList.OrderBy(t => t.GridSeverity));
        }


        #endregion


        #region IDocumentPaneModel

        /// <summary>
        /// Called when the pane closes, to detach the refresh handlers that were attached for this
        /// pane.
        /// </summary>
        public void Closed()
        {
            this._eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Unsubscribe(a => RefreshErrors());
            _eventAggregator.GetEvent<ErrorListService.ErrorsChangedEvent>().Unsubscribe(RefreshErrors);
        }

        /// <summary>
        /// Loads the rows immediately, then subscribes so that later ErrorsChangedEvent
        /// publications refresh them; a failure in either step is logged.
        /// </summary>
        public void Opening()
        {
            try
            {
                RefreshErrors();
                _eventAggregator.GetEvent<ErrorListService.ErrorsChangedEvent>().Subscribe(RefreshErrors);
            }
            catch (Exception e)
            {
                _errorLogger.Catch2( e, true);
            }
        }

        #endregion
    }

}
