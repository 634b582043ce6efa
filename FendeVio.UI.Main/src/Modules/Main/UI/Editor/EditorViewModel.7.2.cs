/*
 * Gives the editor the commands that open job-related views and dialogs, plus the handler for
 * requests to open a job by id. Each command is created lazily on first read and then cached, so
 * every binding shares one instance. The view commands navigate the "DocumentsRegion" region, and
 * the labels command opens the "LabelMenu" dialog. The reports command also carries a CanExecute
 * rule tied to HasOpenJob.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using FendeVio.Api.Interfaces;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Socket;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Logging;
using FendeVio.Core.SettingsStore;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Drawing.Helpers;
using FendeVio.Drawing;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Models.Labels;
using FendeVio.Modules.Main.Api.Models;
using FendeVio.Models.TelerikGrids;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.Modules.Main.UI.CutList.ViewModels;
using FendeVio.Modules.Main.UI.Dialogs.Home;
using FendeVio.Modules.Main.UI.Editor.Home;
using FendeVio.Modules.Main.UI.Editor.Home.RemnantManager;
using FendeVio.Modules.Main.UI.Labels;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Modules.Main.UI.StatusLog;
using ToastNotifications.Messages;
using FendeVio.LocalCache;
using Microsoft.Extensions.Logging.Abstractions;
using Telerik.Windows.Controls;
using Newtonsoft.Json.Serialization;
using FendeVio.Modules.Main.UI.StepsAndWarnings;
using System.Security.Cryptography;
using Telerik.Reporting.Processing;
using FendeVio.UI.Common.Prism;
using static FendeVio.UI.Common.Prism.WindowManager.Base.IWindowManager;
using FendeVio.Modules.Main.Infrastructure;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, FendeVio.UI.Common.UI.IToasterAware
    {
        public void CancelTabSelection()
        {
        }

        /// <summary>
        /// This is an async void event handler, so an exception after the await has no caller to
        /// receive it. The try/catch hands every such exception to _errorLogger.Catch2 rather than
        /// letting it escape from the handler.
        /// </summary>
        private async void OnOpenJobRequested(OpenJobRequestMessageArgs message)
        {
            try
            {
                await TryOpenJobAndReportFailureToTheUser(message.JobId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openJobCutsCommand;
        /// <summary>
        /// The null-coalescing assignment builds the command only on first access and then reuses
        /// it. Without it, each binding read would get a new command object.
        /// </summary>
        public DelegateCommand OpenJobCutsCommand =>
            _openJobCutsCommand ?? (_openJobCutsCommand = new DelegateCommand(OpenJobCuts));

        private void OpenJobCuts()
        {
            // The command has no CanExecute, so it can always be invoked. With no job, it does
            // nothing: no telemetry is recorded and no navigation happens.
            if (Job != null)
            {
                _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.JobSummary));

                RegionManager.RequestNavigate("DocumentsRegion", nameof(JobCutListView));
            }
        }

        private DelegateCommand _openReportsViewCommand;
        public DelegateCommand OpenReportsViewCommand =>
            _openReportsViewCommand ?? (_openReportsViewCommand = new DelegateCommand(OpenReportsView, () => HasOpenJob && _appService.JobDataCache != null)
                .ObservesProperty(() => HasOpenJob));

        private void OpenReportsView()
        {
            try
            {
                // Execute can be called directly without going through CanExecute, so the cache is
                // checked again here before navigating.
                if (_appService.JobDataCache == null) return;

                RegionManager.RequestNavigate("DocumentsRegion", "ReportsView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openLabelReportCommand;
        public DelegateCommand OpenLabelReportCommand =>
            _openLabelReportCommand ?? (_openLabelReportCommand = new DelegateCommand(OpenLabelsView));

        private void OpenLabelsView()
        {
            try
            {
                // If the readiness prompt returns true, the method returns early and the label
                // menu is not opened.
                if (_reportReadinessService.JobHasErrorsPrompt()) return;

                WindowManager.ShowDialog("LabelMenu");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }
        }

        private DelegateCommand _openJobFinalPartsCommand;
        public DelegateCommand OpenJobFinalPartsCommand =>
            _openJobFinalPartsCommand ?? (_openJobFinalPartsCommand = new DelegateCommand(OpenJobFinalParts));

        private void OpenJobFinalParts()
        {
            if (Job != null)
            {
                _telemetry.TrackPageView(EnumDescriptionHelper.DescriptionAttr(TrackedPages.JobFinalParts));

                // The job's vendor is passed to the final-parts view as a navigation parameter
                // under the key "Vendor". The key string must match whatever the receiving view
                // reads.
                var navigationParams = new NavigationParameters();
                navigationParams.Add("Vendor", Job.Vendor);
                RegionManager.RequestNavigate("DocumentsRegion", "FinalPartsView", navigationParams);
            }
        }

        private DelegateCommand _exportReportsToThirdPartyAppCommand;
        public DelegateCommand ExportReportsToThirdPartyAppCommand =>
            _exportReportsToThirdPartyAppCommand ?? (_exportReportsToThirdPartyAppCommand = new DelegateCommand(ExportReportsToThirdPartyApp));
    }
}
