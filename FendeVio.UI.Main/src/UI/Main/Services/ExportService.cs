/*
 * Runs each CSV or file export for the currently open job: it checks preconditions, gathers data
 * from the job's cache or the report data source, and hands it to a writer for that format. Every
 * export first calls ValidateJobDataCache to require an open job and a data cache. All but the
 * third-party export then show the readiness prompt and return quietly, writing nothing, when it
 * reports errors. The cut-list style exports also need the cache's stock list and the team cut
 * order from user settings. Any failure is rethrown as a plain Exception whose message names the
 * export, with the original kept as InnerException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ToastNotifications;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services.Exports;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Reports.Data.FinalGlass;
using FendeVio.Reports.Data;
using FendeVio.Reports.Data.FinalParts;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Reports.Exports;
using CalvaVex.MVVM.IO;

namespace FendeVio.UI.Main.Services
{
    /// <summary>
    /// Holds no job state of its own; the job and its cache are read from the app service at call
    /// time, so each export reflects whichever job is open when it runs.
    /// </summary>
    public class ExportService : IExportService
    {

        private readonly IAppService _appService;
        private readonly IErrorListService _errorListService;
        private readonly IReportReadinessService _reportReadinessService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IFinalPartsService _finalPartsService;
        private readonly IFinalGlassService _finalGlassService;
        private readonly IFendeVioReportDataSource _fendeVioReportDataSource;
        private readonly IReportService _reportService;
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// Stores each dependency as given, with no null checks; a null service only surfaces when
        /// an export uses it, and then arrives wrapped by that export's catch.
        /// </summary>
        public ExportService(IAppService appService, IErrorListService errorListService,
            IReportReadinessService reportReadinessService,
            IUserSettingsService userSettingsService,
            IFinalPartsService finalPartsService, IFinalGlassService finalGlassService,
            IFendeVioReportDataSource fendeVioReportDataSource,
            IReportService reportService,
            IFileService fileService,
            IErrorLogger errorLogger)
        {
            _appService = appService;
            _errorListService = errorListService;
            _reportReadinessService = reportReadinessService;
            _userSettingsService = userSettingsService;
            _finalPartsService = finalPartsService;
            _finalGlassService = finalGlassService;
            _fendeVioReportDataSource = fendeVioReportDataSource;
            _reportService = reportService;
            _fileService = fileService;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Shared precondition: throws InvalidOperationException when no job is open, and also when
        /// a job is open but its data cache is null. The exports catch it and rewrap it, so callers
        /// see it only as the InnerException.
        /// </summary>
        private void ValidateJobDataCache()
        {
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("No job is currently open");
            }

            if (_appService.JobDataCache == null)
            {
                throw new InvalidOperationException("Job data cache is not ready");
            }
        }

        /// <summary>
        /// Declared async but awaits nothing, so the whole body runs synchronously; an exception is
        /// stored in the returned task and surfaces when the caller awaits it.
        /// </summary>
        public async Task ExportFinalSummaryAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                // A true result ends the export with no file written and no exception, so a
                // completed task alone does not show whether a file was produced.
                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // The summary is built from the report data source rather than from the cache
                // directly; the cache check above still has to pass first.
                new FinalSummaryExport().ExportCsv(_fendeVioReportDataSource,
                    filePath, quickToaster, false);
            }
            catch (Exception ex)
            {
                // Every exception is turned into a base Exception, including the
                // InvalidOperationException from validation, so callers that catch
                // InvalidOperationException will not see these.
                throw new Exception("Error exporting Final Summary: " + ex.Message, ex);
            }
        }

        public async Task ExportFinalPartsAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // ToList evaluates the parts sequence once, and that single list is what the
                // writer receives alongside the cache.
                var finalPartsList = _finalPartsService
                    .CreateFinalPartsList(_appService.JobDataCache).ToList();

                _finalPartsService.ExportCsv(_appService.JobDataCache,
                    finalPartsList, filePath, quickToaster);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Final Parts: " + ex.Message, ex);
            }
        }

        public async Task ExportFinalGlassAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // The glass items come straight from the cache and go unchanged to the CSV writer
                // together with the metric flag.
                var allGlassListItems = _finalGlassService
                    .GetFinalGlassListItems(_appService.JobDataCache);

                // A job with no vendor counts as non-metric: a null Vendor gives a null IsMetric,
                // and ?? turns that into false.
                bool isMetric = _appService.Job.Vendor?.IsMetric ?? false;

                new GlassExports().ExportFinalGlassCsv(allGlassListItems,
                    filePath, quickToaster, isMetric);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Final Glass: " + ex.Message, ex);
            }
        }

        public async Task ExportLinealPartsAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                var finalPartsList = _finalPartsService
                    .CreateFinalPartsList(_appService.JobDataCache).ToList();

                // The materialised parts list is turned into report data first; the lineal CSV is
                // written from that prepared data, not from the raw list.
                var reportData = _finalPartsService.PrepareReportData(
                    _appService.JobDataCache, finalPartsList);

                new FinalPartsExports().ExportCsv(reportData, filePath, quickToaster);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Lineal Parts: " + ex.Message, ex);
            }
        }

        public async Task ExportGlassToOrderAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // This is the method's only await; the glass location format is read from the
                // persisted options for report 6 and decides how the to-order items are built.
                var options = await _reportService.GetReportPersistedOptionsOrEmpty(6);

                var glassToOrder = _finalGlassService.GetFinalGlassToOrderItems(
                    _appService.JobDataCache,
                    options.GetGlassLocationFormat());

                new GlassExports().ExportGlassToOrderCsv(
                    glassToOrder, filePath, quickToaster, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Glass To Order: " + ex.Message, ex);
            }
        }

        public async Task ExportMetalRecapAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                new CutListExports().ExportMetalRecapCsv(
                    _fendeVioReportDataSource, filePath, quickToaster);
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting Metal Recap: " + e.Message, e);
            }
        }

        public async Task ExportCutListAsync(string filePath, CutListExportOptions options = null)
        {
            try
            {
                ValidateJobDataCache();

                // Checked before the errors prompt, so a job without a stock list fails at once
                // and the user is never asked about errors for an export that cannot run.
                if (_appService.JobDataCache.StockList == null)
                {
                    throw new InvalidOperationException("The cut list does not appear to be ready for export");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                // With no options from the caller, drop-cut and head-cleanup output are both off;
                // an options object passed in by the caller is used exactly as given.
                options ??= new CutListExportOptions
                {
                    IncludeDropCut = false,
                    IncludeHeadCleanup = false
                };

                var exportService = new GenericCutListCsvExportSerivce();

                // Team settings are fetched only after the prompt passes; their CutOrder value
                // goes to the writer together with the job, the stock list and the options.
                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                exportService.ExportOptimizedCutListToFile(_appService.Job,
                    _appService.JobDataCache.StockList, filePath, options, teamSettings.CutOrder);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Cut List: " + ex.Message, ex);
            }
        }

        public async Task ExportStockListAsync(string filePath, CutListExportOptions options = null)
        {
            try
            {
                // Uses the same guard order, defaults and writer as the cut list export; only the
                // error messages name the stock list.
                ValidateJobDataCache();

                if (_appService.JobDataCache.StockList == null)
                {
                    throw new InvalidOperationException("The stock list does not appear to be ready for export");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                options ??= new CutListExportOptions
                {
                    IncludeDropCut = false,
                    IncludeHeadCleanup = false
                };

                var exportService = new GenericCutListCsvExportSerivce();

                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                exportService.ExportOptimizedCutListToFile(_appService.Job,
                    _appService.JobDataCache.StockList, filePath, options, teamSettings.CutOrder);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting Stock List: " + ex.Message, ex);
            }
        }

        public async Task ExportTigerStopAsync(string filePath, CutListExportOptions options = null)
        {
            try
            {
                // Uses the same guards and default options as the cut list export, but writes
                // through a different CSV export service.
                ValidateJobDataCache();

                if (_appService.JobDataCache.StockList == null)
                {
                    throw new InvalidOperationException("The cut list does not appear to be ready for export");
                }

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return;
                }

                options ??= new CutListExportOptions
                {
                    IncludeDropCut = false,
                    IncludeHeadCleanup = false
                };

                var exportService = new TigerStopCsvExportService();

                var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
                exportService.ExportOptimizedCutListToFile(_appService.Job,
                    _appService.JobDataCache.StockList, filePath, options, teamSettings.CutOrder);
            }
            catch (Exception ex)
            {
                throw new Exception("Error exporting TigerStop: " + ex.Message, ex);
            }
        }

        public async Task ExportToThirdPartyAppAsync(string filePath)
        {
            try
            {
                ValidateJobDataCache();

                // Unlike the other exports, this one skips the errors prompt, so it writes
                // whenever a job and its cache exist. The exporter is created for each call from
                // the parts and glass services.
                var smartBuilderExportService = new SmartBuilderExportService(_finalPartsService, _finalGlassService);
                smartBuilderExportService.Export(filePath, _appService.JobDataCache);
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting to third party app: " + e.Message, e);
            }
        }

        /// <summary>
        /// Not async: exceptions, including the wrapped one from the catch, are thrown straight out
        /// of the call before any task exists. Both normal paths return an already completed task.
        /// </summary>
        public Task ExportMarkupAsync(string filePath, Notifier quickToaster)
        {
            try
            {
                ValidateJobDataCache();

                if (_reportReadinessService.JobHasErrorsPrompt())
                {
                    return Task.CompletedTask;
                }

                new MarkupSummaryExport().ExportCsv(_fendeVioReportDataSource,
                    filePath, quickToaster);

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Because the method is not async, this rethrow reaches the caller synchronously
                // instead of faulting a returned task.
                throw new Exception("Error exporting Markup Summary: " + ex.Message, ex);
            }
        }
    }
}
