/*
 * Lets the user set one multiplier on a set of parts received through navigation, then applies it
 * either through the catalog API or to the current job. OnNavigatedTo unpacks an
 * EditMultipliersViewNavigationRequest into the part ids, scope, vendor and count. ApplyCommand
 * stays disabled until the multiplier is in range and free of errors. ApplyCommandExecute writes
 * the change and closes the window with true, while Cancel or a failed navigation closes it with
 * false. Errors are reported through IErrorLogger.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.FinalParts
{
    public class EditMultipliersViewModel : ValidatableBindableBase, IWindowManagerAware, INavigationAware
    {
        public string Title { get; set; } = "Bulk Change Multipliers";

        readonly IErrorLogger _errorLogger;
        readonly IApiClient _apiClient;
        readonly IAppService _appService;
        readonly IJobOperationsService _jobOperationsService;

        IEnumerable<string> _partIds;

        public EditMultipliersViewModel(IErrorLogger errorLogger, IApiClient apiClient,
                IAppService appService, IJobOperationsService jobOperationsService)
        {
            Title = "Edit Multipliers";
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _appService = appService;
            _jobOperationsService = jobOperationsService;
        }

        /// <summary>
        /// Set from the navigation request, and decides in ApplyCommandExecute which write path
        /// runs.
        /// </summary>
        ObjectScope _scope;

        #region IWindowManagerAware

        public IWindowManager WindowManager { get; set; }

        #endregion


        string _vendorId = string.Empty;
        public string VendorId
        {
            get => _vendorId;
            set => SetProperty(ref _vendorId, value);
        }

        [Range(0.001, 9.0)]
        public float? Multiplier
        {
            get => _multiplier;
            set => SetProperty(ref _multiplier, value);
        }

        float? _multiplier;

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
            => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // The request is read from the "request" key. A missing or wrongly typed value
                // throws, and the error is logged before the window goes back with false.
                EditMultipliersViewNavigationRequest request = (EditMultipliersViewNavigationRequest)navigationContext.Parameters["request"];

                _partIds = request.PartIds;

                _scope = request.Scope;

                VendorId = request.VendorId;

                // Count() enumerates the ids once to fill PartCount.
                PartCount = _partIds.Count();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
                WindowManager.GoBack(false);
            }
        }

        #endregion

        int _partCount;

        public int PartCount
        {
            get => _partCount;
            set => SetProperty(ref _partCount, value);
        }

        #region CancelCommand

        DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelCommandExecute));

        /// <summary>
        /// Closes the window with false and writes nothing.
        /// </summary>
        public void CancelCommandExecute() => WindowManager.GoBack(false);

        #endregion

        #region ApplyCommand

        DelegateCommand _applycommand;
        /// <summary>
        /// Created on first access. ObservesProperty re-queries CanApplyCommandExecute whenever
        /// Multiplier or HasErrors changes.
        /// </summary>
        public DelegateCommand ApplyCommand =>
            _applycommand ?? (_applycommand = new DelegateCommand(ApplyCommandExecute, CanApplyCommandExecute)
                .ObservesProperty(() => Multiplier)
                .ObservesProperty(() => HasErrors));

        /// <summary>
        /// A null multiplier fails the pattern match. For example, 0.0005 is rejected, while 2.5
        /// passes when there are no errors.
        /// </summary>
        public bool CanApplyCommandExecute() => Multiplier is float multiplier && multiplier >= 0.001 && multiplier <= 10.0f && !HasErrors;

        /// <summary>
        /// Because this is async void, every failure must be caught here: it is logged and the
        /// window stays open.
        /// </summary>
        public async void ApplyCommandExecute()
        {
            try
            {
                if (_partIds == null)
                    throw new NullReferenceException("The _partIds list is null");

                // A null Multiplier returns without writing and leaves the window open.
                if (!Multiplier.HasValue)
                    return;

                // Catalog scope sends one request for all ids and lets the server update them.
                if (_scope is ObjectScope.Catalog)
                {
                    UpdateMultipliersRequest req = new UpdateMultipliersRequest()
                    {
                        Ids = _partIds,
                        Multiplier = Multiplier.Value,
                        VendorId = VendorId
                    };

                    await _apiClient.Parts.UpdateMultipliersAsync(req);
                }
                else if (_scope is ObjectScope.Job)
                {
                    // Job scope needs both the current job and its data cache, and either one
                    // missing throws before any part is changed.
                    if (_appService.Job == null)
                        throw new NullReferenceException("The current Job is null");

                    if (_appService.JobDataCache == null)
                        throw new NullReferenceException("The current JobDataCache is null");

                    // Keyed by part id. Duplicate ids on the job make ToDictionary throw, and that
                    // exception lands in the catch.
                    Dictionary<string, Part> dict = _appService.Job.Parts.ToDictionary(p => p.Id);

                    // Each listed part gets the multiplier in memory and is passed to UpdatePart.
                    // If an id is missing the loop stops: parts already changed keep the new
                    // value, and the job is not sent.
                    foreach (var pid in _partIds)
                    {
                        dict.TryGetValue(pid, out Part part);

                        if (part == null)
                            throw new Exception($"A part with ID '{pid}' was not found on the job, yet was it was passed to EditMultipliersView. The operation cannot complete.");

                        part.Multiplier = Multiplier.Value;

                        _jobOperationsService.UpdatePart(_appService.Job, part);
                    }

                    // The whole job is sent once after the loop, not once per part.
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }
                else
                    throw new NotSupportedException("Invalid scope for applying multipliers.");

                // Reached only after one of the two scopes wrote successfully, because any other
                // scope throws NotSupportedException first.
                WindowManager.GoBack(true);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion
    }
}
