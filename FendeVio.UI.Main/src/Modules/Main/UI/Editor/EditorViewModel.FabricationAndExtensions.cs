/*
 * Bridges the editor to the fabrication extension and the Extensions menu, and handles account and
 * session commands. Changes of the active elevation are published on the event aggregator as
 * fabrication snapshots built from the job and its per-elevation cache. The fabrication commands
 * first make sure the extension is loaded, so its subscribers exist before requests are published
 * or its window is shown. Extension discovery fills ExtensionMenuItems, which admin role and
 * company entitlements filter through IsEntitled, and then loads sign-in extensions and appends
 * install or update entries. Manifests can bind menu entries to the fabrication commands by name
 * through HostCommands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CsvHelper;
using devDept.Eyeshot;
using devDept.Geometry;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Data;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Extensions;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.Editor.Menu;
using FendeVio.Processing;
using FendeVio.Reports.Data;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Utils;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
    {
        /// <summary>
        /// Runs on each active-elevation change. The fabrication event is published before the null
        /// check, so subscribers are also told when no elevation is active and can clear their
        /// state.
        /// </summary>
        private void HandleActiveElevation(FendeVio.Models.Elevation obj)
        {
            PublishActiveElevationFabrication(obj);

            if (obj == null)
            {
                return;
            }

            // Punch openings are exempt. Any other elevation missing a panel count, height or
            // width sends the user to the elevation tool tab. For example, 3 panels with an
            // OriginalHeight of 0 triggers the navigation.
            if (!obj.IsPunchOpening)
                if (!(obj.NumberOfPanels > 0 && obj.OriginalHeight > 0 && obj.OriginalWidth > 0))
                {
                    // BeginInvoke queues the navigation on the UI dispatcher instead of running it
                    // inside the current change notification.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            RegionManager.RequestNavigate("DocumentsRegion", "ElevationToolTabView",
                                result => { });
                        }));
                }
            // The command observes only HasOpenJob, so a change of active elevation must
            // re-evaluate its CanExecute here.
            OpenElevationFabrication3DCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Publishes the active elevation and its cached cut list, if any.
        /// </summary>
        private void PublishActiveElevationFabrication(FendeVio.Models.Elevation elevation)
        {
            // With no elevation or no job, every identifying field is null. The raked-cut
            // allowance falls back to 0 when Job itself is null.
            if (elevation == null || Job == null)
            {
                EventAggregator.GetEvent<ActiveElevationFabricationChangedEvent>()
                    .Publish(new ActiveElevationFabricationChangedEventArgs(null, null, null, null, Job?.LengthAddForRakedCuts ?? 0));
                return;
            }

            // No match leaves framingSystem null, and it is published as null rather than skipped.
            var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);

            IReadOnlyList<CutListItem> cutListItems = null;
            // Without a cache entry for this elevation the cut list is published as null, which
            // subscribers can tell apart from an empty list.
            if (_appService.JobDataCache != null
                && _appService.JobDataCache.Elevations.TryGetValue(elevation.Id, out var cache))
            {
                cutListItems = cache.GeneratedCutListItems;
            }

            EventAggregator.GetEvent<ActiveElevationFabricationChangedEvent>().Publish(
                new ActiveElevationFabricationChangedEventArgs(
                    elevation.Id,
                    elevation.Code,
                    framingSystem,
                    cutListItems,
                    Job.LengthAddForRakedCuts));
        }

        /// <summary>
        /// Publishes a snapshot of every elevation that is ready for fabrication export.
        /// </summary>
        private void PublishElevationFabricationExportAllSnapshot()
        {
            EventAggregator.GetEvent<ElevationFabricationExportAllSnapshotEvent>()
                .Publish(BuildElevationFabricationExportAllSnapshot());
        }

        /// <summary>
        /// Collects the processed cuts of every elevation whose framing system has engineering
        /// details, and notes the elevations that were left out or only partly processed.
        /// </summary>
        private ElevationFabricationExportAllSnapshot BuildElevationFabricationExportAllSnapshot()
        {
            // With no job or no cache, an empty snapshot is returned rather than null.
            if (Job == null || _appService.JobDataCache == null)
            {
                return new ElevationFabricationExportAllSnapshot();
            }

            var readyCuts = new List<CutListItem>();
            var uncachedElevations = new List<string>();
            // The set is case-insensitive and values are trimmed before adding, so "Series A " and
            // "series a" count as one series.
            var series = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Elevations are visited in case-insensitive Mark order, so ReadyCuts and
            // UncachedElevations come out in that order.
            foreach (var cache in _appService.JobDataCache.Elevations.Values.OrderBy(cache => cache.Mark, StringComparer.OrdinalIgnoreCase))
            {
                var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == cache.Model.FrameId);
                if (framingSystem?.EngineeringDetails == null)
                {
                    // Elevations without engineering details are skipped silently.
                    continue;
                }

                // An empty list is reported as not yet generated. A null list is not guarded here.
                var cutListItems = cache.GeneratedCutListItems;
                if (cutListItems.Count == 0)
                {
                    uncachedElevations.Add(cache.Mark + ": no cut list yet.");
                    continue;
                }

                // Only cuts with a bounding box have been processed for fabrication.
                var processedCuts = cutListItems.Where(cut => cut.BoxMin != null && cut.BoxMax != null).ToList();
                // Only elevations with none of their cuts processed are excluded entirely.
                if (processedCuts.Count == 0)
                {
                    uncachedElevations.Add(cache.Mark + ": fabrication has not been processed.");
                    continue;
                }

                // A partly processed elevation is still exported, and the gap is reported. For
                // example, 10 cuts with 7 boxed adds "3 of 10 cuts have no fabrication data." and
                // contributes the 7 boxed cuts.
                if (processedCuts.Count < cutListItems.Count)
                {
                    uncachedElevations.Add($"{cache.Mark}: {cutListItems.Count - processedCuts.Count} of {cutListItems.Count} cuts have no fabrication data.");
                }

                readyCuts.AddRange(processedCuts);
                if (!string.IsNullOrWhiteSpace(framingSystem.Series))
                {
                    series.Add(framingSystem.Series.Trim());
                }
            }

            // Missing job and vendor names fall back to a fixed name and to empty, and units
            // default to non-metric when the job has no vendor.
            return new ElevationFabricationExportAllSnapshot
            {
                JobName = Job.Name ?? "FendeVio",
                VendorName = Job.VendorName ?? string.Empty,
                LengthsAreMillimetres = Job.Vendor?.IsMetric ?? false,
                // A series is reported only when every ready elevation shares the same one.
                Series = series.Count == 1 ? series.First() : null,
                ReadyCuts = readyCuts,
                UncachedElevations = uncachedElevations
            };
        }

        /// <summary>
        /// async void, because it serves as an event callback. Startup continues only after the
        /// user has agreed.
        /// </summary>
        private async void OnUserAgreedToTerms()
        {
            await ContinueStartup();
        }

        /// <summary>
        /// Created on first access and cached in its backing field, so bindings always see the same
        /// instance. The other command properties below follow the same pattern.
        /// </summary>
        public DelegateCommand ManageAccountCommand
        {
            get { return _manageAccountCommand ?? (_manageAccountCommand = new DelegateCommand(ManageAccount)); }
        }

        private void ManageAccount()
        {
            try
            {
                // UseShellExecute hands the address to the operating system, which opens it in the
                // default browser. Any failure is ignored and the user stays in the editor.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://accounts.estimating.example/",
                    UseShellExecute = true
                });
            }
            catch { }
        }

        public DelegateCommand SignOutCommand
        {
            get { return _signOutCommand ?? (_signOutCommand = new DelegateCommand(SignOutCommandExecute)); }
        }

        private async void SignOutCommandExecute()
        {
            try
            {
                // Ask the user to confirm the sign out
                if (!MessageDialog.Prompt("Signing out will cause the application to restart and ask for an email and password. Would you like to continue?", "Sign Out and Restart?"))
                {
                    return;
                }

                // Create and show SignOutWindow
                var signOutWindow = new FendeVio.UI.Main.Account.SignOutWindow();
                // The sign-out window is awaited so that sign-out completes before the restart.
                await signOutWindow.Invoke();

                var ds = _appService.Job;

                // Restart the application
                ApplicationRestart.Restart();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// The hub's "Disconnect": the account signed in on another device. As the sign-out
        /// command does, the user is told, signed out and the application restarts.
        /// </summary>
        private async void OnConcurrentDeviceSignin()
        {
            try
            {
                // Unlike the sign-out command, the user is not asked. The message is only
                // informational and sign-out always follows.
                MessageDialog.ShowMessage("This account has signed in on another device. The application will sign out and restart.", "Signed In Elsewhere");
                await new FendeVio.UI.Main.Account.SignOutWindow().Invoke();
                ApplicationRestart.Restart();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        public DelegateCommand TeamMenuCommand
        {
            get { return _teamMenuCommand ?? (_teamMenuCommand = new DelegateCommand(TeamMenuCommandExecute)); }
        }

        private async void TeamMenuCommandExecute()
        {
            // The job is saved and closed before re-authentication, so its pending changes are kept
            // and none are written under the new team.
            try
            {
                // Save and close must finish before navigating. Otherwise the authentication view
                // could replace the editor while the job is still open.
                await _appService.SaveAndCloseJob();
            }
            catch (Exception ex)
            {
                // A failed save is logged and the job is closed as before, so the switch goes on.
                await _errorLogger.Catch(ex, true);
                _appService.CloseJobWithoutSaving();
            }

            var parameters = new NavigationParameters
            {
                { "Reconnect", true }
            };

            // The "Reconnect" flag lets AuthenticateView know it is switching an existing session
            // rather than starting a first sign-in.
            RegionManager.RequestNavigate("WindowContentRegion", "AuthenticateView", parameters);
        }

        public DelegateCommand OpenEntranceBuilderCommand
        {
            get { return _openEntranceBuilderCommand ?? (_openEntranceBuilderCommand = new DelegateCommand(this.OpenEntranceBuilder)); }
        }

        private void OpenEntranceBuilder()
        {

        }

        /// <summary>
        /// Opens the 3D fabrication window for the active elevation, loading the Fabrication
        /// extension first if needed.
        /// </summary>
        public DelegateCommand OpenElevationFabrication3DCommand
        {
            get
            {
                // CanExecute also depends on the active elevation and the cache.
                // HandleActiveElevation raises CanExecuteChanged for those, while ObservesProperty
                // covers only HasOpenJob.
                return _openElevationFabrication3DCommand ?? (_openElevationFabrication3DCommand =
                    new DelegateCommand(async () => await OpenElevationFabrication3DAsync(),
                        CanOpenElevationFabrication3D)
                    .ObservesProperty(() => HasOpenJob));
            }
        }

        private bool CanOpenElevationFabrication3D()
        {
            // All three must exist: an active elevation, a job and the elevation cache.
            if (_appService.ActiveElevation == null || Job == null || _appService.JobDataCache == null)
            {
                return false;
            }

            var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
            // The elevation's framing system must exist and carry engineering details.
            if (framingSystem?.EngineeringDetails == null)
            {
                return false;
            }

            // Requires the elevation's cached metadata.
            return _appService.JobDataCache.Elevations.TryGetValue(_appService.ActiveElevation.Id, out var elevationCache) && elevationCache.Metadata != null;
        }

        private async Task OpenElevationFabrication3DAsync()
        {
            try
            {
                // The exception thrown here is caught below and reported through Catch2 like any
                // other failure.
                if (WindowManager == null)
                {
                    throw new System.NullReferenceException("WindowManager was not set.");
                }

                // State is checked again because it may have changed since CanExecute was last
                // evaluated.
                if (_appService.ActiveElevation == null || Job == null)
                {
                    return;
                }

                var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == _appService.ActiveElevation.Model.FrameId);
                if (framingSystem?.EngineeringDetails == null)
                {
                    QuickToaster?.ShowError("Active elevation framing system has no engineering details.");
                    return;
                }

                // Stops here if the extension is missing or fails to load. The user has already
                // been told by EnsureExtensionLoadedAsync.
                if (!await EnsureExtensionLoadedAsync("fendevio.fabricate", "Fabrication"))
                    return;

                // The 3D view reads these values by key, so renaming a key requires the same
                // change on the receiving view.
                var parameters = new NavigationParameters
                {
                    { "elevationId", _appService.ActiveElevation.Id },
                    { "framingSystem", framingSystem },
                    { "elevationCode", _appService.ActiveElevation.Model.Code },
                    { "lengthAddForRakedCuts", Job.LengthAddForRakedCuts },
                    { "jobName", Job.Name },
                    { "vendorName", Job.VendorName ?? string.Empty },
                    { "lengthsAreMillimetres", Job.Vendor?.IsMetric ?? false }
                };

                // Pass the cached cut-list items so the 3D window uses the current cut list.
                if (_appService.JobDataCache != null
                    && _appService.JobDataCache.Elevations.TryGetValue(_appService.ActiveElevation.Id, out var elevationCache))
                {
                    // Omitted when there is no cache entry, so the view must handle a missing
                    // "cutListItems" parameter.
                    parameters.Add("cutListItems", elevationCache.GeneratedCutListItems);
                }

                WindowManager.Show("ElevationFabrication3DView", parameters);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>Walks every cached elevation and raises the processing request for each one in turn.</summary>
        public DelegateCommand ProcessAllElevationFabricationCommand
        {
            get
            {
                return _processAllElevationFabricationCommand ?? (_processAllElevationFabricationCommand =
                    new DelegateCommand(async () => await ProcessAllElevationFabricationAsync(),
                        CanProcessAllElevationFabrication)
                    .ObservesProperty(() => HasOpenJob));
            }
        }

        private bool CanProcessAllElevationFabrication()
        {
            // A cheap check only. The per-elevation conditions are evaluated when the command
            // runs.
            return Job != null && _appService.JobDataCache != null;
        }

        private async Task ProcessAllElevationFabricationAsync()
        {
            try
            {
                if (Job == null || _appService.JobDataCache == null)
                {
                    return;
                }

                // Load the Fabrication extension first so its handlers are subscribed before the
                // requests are published.
                if (!await EnsureExtensionLoadedAsync("fendevio.fabricate", "Fabrication"))
                    return;

                int requested = 0;
                // Each eligible elevation gets one request event. Publishing does not wait for
                // processing, so the later toast reports requests sent, not work finished.
                foreach (var cache in _appService.JobDataCache.Elevations.Values)
                {
                    // Both the metadata and a non-empty generated cut list are needed. Either
                    // missing skips the elevation silently.
                    if (cache.Metadata == null || cache.GeneratedCutListItems.Count == 0)
                    {
                        // No metadata or no cut list yet: nothing to process.
                        continue;
                    }

                    var framingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == cache.Model.FrameId);
                    if (framingSystem?.EngineeringDetails == null)
                    {
                        continue;
                    }

                    // The request carries the ElevationCutListsGeneratedEventArgs payload:
                    // elevation, framing system, its engineering details, the cut list and the
                    // job's raked-cut allowance.
                    EventAggregator.GetEvent<ElevationFabricationProcessingRequestedEvent>().Publish(
                        new ElevationCutListsGeneratedEventArgs(
                            cache.ElevationId,
                            framingSystem.Id,
                            framingSystem.EngineeringDetails,
                            cache.GeneratedCutListItems,
                            Job.LengthAddForRakedCuts));
                    requested++;
                }

                // Zero requests gives an explanatory toast instead of a "started" message, for
                // example when no elevation has a cut list yet.
                if (requested == 0)
                {
                    QuickToaster?.ShowInformation("No elevations have engineering details and a cut list yet.");
                    return;
                }

                QuickToaster?.ShowInformation($"Fabrication started for {requested} elevation(s).");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true);
            }
        }

        /// <summary>
        /// Returns null when the region is null or holds no active EditorView.
        /// </summary>
        private EditorView GetEditorView()
        {
            var region = RegionManager.Regions["WindowContentRegion"];
            if (region != null)
            {
                return region.ActiveViews.OfType<EditorView>().FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Returns a delegate that shows an error toast with the given message. Hovering freezes
        /// the toast. Clicking it hands the exception captured with that message to Catch2 and
        /// closes the toast.
        /// </summary>
        public Action<string, Exception> CreateShowErrorAction(Notifier toaster)
        {
            return (msg, ex) =>
            {
                toaster.ShowError(msg, new MessageOptions
                {
                    FreezeOnMouseEnter = true,
                    UnfreezeOnMouseLeave = true,
                    NotificationClickAction = (x) =>
                    {
                        _errorLogger.Catch2(ex, true);
                        x.Close();
                    }
                });
            };
        }

        /// <summary>
        /// Discovers available extensions and updates the menu items
        /// </summary>
        private async Task RefreshExtensionsList()
        {
            try
            {
                // Setting the variable to "0" at either user or machine level turns discovery off
                // entirely. ExtensionMenuItems and HasExtensions are then left as they were.
                if (Environment.GetEnvironmentVariable("WBP_EXTENSIONS_ENABLED", EnvironmentVariableTarget.User) == "0"
                    || Environment.GetEnvironmentVariable("WBP_EXTENSIONS_ENABLED", EnvironmentVariableTarget.Machine) == "0")
                {
                    return;
                }

                var extensions = await _extensionService.DiscoverExtensionsAsync();
                // A fresh collection replaces the old one, so the entries are rebuilt from scratch
                // and not appended to a previous list.
                ExtensionMenuItems = new ObservableCollection<ExtensionMenuItemViewModel>();

                // A principal that is not a ClaimsPrincipal, or no principal at all, is treated as
                // non-admin.
                var isAdmin = (Thread.CurrentPrincipal as ClaimsPrincipal)?.IsInRole("admin") ?? false;

                // Also skip any version mismatches
                foreach (var ext in extensions.Where(e => e.IsManifestLoaded && e.Manifest.Enabled && !e.IsVersionMismatch))
                {
                    // An extension whose required entitlement this company does not hold is hidden.
                    if (!IsEntitled(ext.Manifest.RequiresEntitlement))
                    {
                        _logger.LogInformation(
                            "Extension {ExtensionId} requires entitlement {Entitlement}, which this company does not hold; hiding it.",
                            ext.Manifest.Id, ext.Manifest.RequiresEntitlement);
                        continue;
                    }

                    // A manifest with no MenuItems contributes nothing instead of throwing. Hidden
                    // items are dropped before the admin check.
                    foreach (var menuItem in ext.Manifest.MenuItems?.Where(m => m.Visible) ?? Enumerable.Empty<ExtensionMenuItem>())
                    {
                        // Admin-only extensions and menu items are hidden from non-admins.
                        if (!isAdmin && (ext.Manifest.RequiresAdmin || menuItem.RequiresAdmin))
                        {
                            continue;
                        }

                        ExtensionMenuItems.Add(CreateExtensionMenuItem(ext.Manifest, menuItem));
                    }
                }

                // HasExtensions reflects only these entries at this point. The install entries
                // added later recompute it.
                HasExtensions = ExtensionMenuItems.Any();
                _logger.LogInformation(
                    "Discovered {Count} extension menu items from {ExtensionCount} extensions",
                    ExtensionMenuItems.Count, extensions.Count);

                await LoadSignInExtensionsAsync(extensions);

                // Add entries for extensions that can be installed or updated.
                AppendExtensionInstallItemsAsync(isAdmin);
            }
            catch (Exception ex)
            {
                // On any discovery failure the menu is emptied rather than left half-built.
                _logger.LogError(ex, "Error discovering extensions");
                ExtensionMenuItems = new ObservableCollection<ExtensionMenuItemViewModel>();
                HasExtensions = false;
            }
        }

        /// <summary>
        /// Loads every discovered extension that asks to be loaded at sign-in rather than when one of
        /// its menu items is first clicked.
        /// </summary>
        private async Task LoadSignInExtensionsAsync(IReadOnlyCollection<ExtensionInfo> extensions)
        {
            // Extensions load one at a time in discovery order. Each load is awaited before the
            // next begins.
            foreach (var extension in extensions.Where(e => e.IsManifestLoaded && e.Manifest.LoadOnSignIn))
            {
                var extensionId = extension.Manifest.Id;
                if (string.IsNullOrEmpty(extensionId))
                {
                    continue;
                }

                // Skips extensions the service does not report as available, and those already
                // loaded, so calling this again does not load anything twice.
                if (!_extensionService.IsExtensionAvailable(extensionId) || _extensionService.IsExtensionLoaded(extensionId))
                {
                    continue;
                }

                if (!IsEntitled(extension.Manifest.RequiresEntitlement))
                {
                    continue;
                }

                // A failure is logged for that extension only, so the remaining sign-in extensions
                // still load.
                try
                {
                    if (!await _extensionService.LoadExtensionAsync(extension))
                    {
                        _logger.LogWarning("Sign-in extension {ExtensionId} did not load", extension.Manifest.Id);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Sign-in extension {ExtensionId} failed to load", extension.Manifest.Id);
                }
            }
        }

        /// <summary>
        /// Publishes the signed-in user's email, the dataset and the entitlements once both the
        /// email and the dataset are known.
        /// </summary>
        private void PublishEditorSessionStarted()
        {
            var email = Thread.CurrentPrincipal?.GetUserFromPrincipal()?.Email;
            var datasetId = _appService.DatasetId;

            // Returns without publishing when either the email or the dataset id is missing.
            // Nothing is queued to publish later.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(datasetId))
            {
                return;
            }

            EventAggregator.GetEvent<EditorSessionStartedEvent>().Publish(
                new EditorSessionInfo(email, datasetId, _appService.Entitlements));
        }

        /// <summary>
        /// Whether this company holds the entitlement an extension requires to be visible and
        /// loadable. An extension with no <c>RequiresEntitlement</c> is unaffected by this check; an
        /// administrator is shown every extension even when its entitlement is missing.
        /// </summary>
        private bool IsEntitled(string requiredEntitlement)
        {
            // A blank requirement or a held entitlement passes. For example, "" returns true, and
            // "X" returns true when the company holds X.
            if (string.IsNullOrWhiteSpace(requiredEntitlement) || _appService.HasEntitlement(requiredEntitlement))
            {
                return true;
            }

            // The last fallback: a missing entitlement still passes for a user in the "admin"
            // role.
            var isAdmin = (Thread.CurrentPrincipal as ClaimsPrincipal)?.IsInRole("admin") ?? false;
            return isAdmin;
        }

        /// <summary>
        /// Adds an Extensions-menu entry for each extension that can be installed or updated and
        /// that the user is entitled to see. Failures are logged and otherwise ignored.
        /// </summary>
        private async Task AppendExtensionInstallItemsAsync(bool isAdmin)
        {
            IReadOnlyList<ExtensionInstallCandidate> candidates;
            try
            {
                candidates = await _extensionInstaller.GetAvailableInstallsAsync();

                // Entitlement filtering applies to admins as well, but IsEntitled itself lets
                // admins through.
                candidates = candidates.Where(candidate => IsEntitled(candidate.Entry.RequiresEntitlement)).ToList();
                if (!isAdmin)
                {
                    // Non-admins only see updates (Stale) of non-admin entries. First installs are
                    // offered to admins only.
                    candidates = candidates.Where(candidate => !candidate.Entry.RequiresAdmin && candidate.Reason == ExtensionInstallReason.Stale).ToList();
                }

                if (candidates.Count == 0)
                {
                    return;
                }

                // The collection is bound to the menu, so it is changed on the UI dispatcher
                // thread.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var menuItems = ExtensionMenuItems;
                    // Guards against the menu collection having been cleared before this ran.
                    if (menuItems == null)
                    {
                        return;
                    }

                    foreach (var candidate in candidates)
                    {
                        // Updates and first installs are worded differently.
                        bool isUpdate = candidate.Reason == ExtensionInstallReason.Stale;
                        // The ".install" suffix keeps the entry's id apart from the extension's
                        // own menu ids. For example, "fendevio.fabricate" becomes
                        // "fendevio.fabricate.install".
                        ExtensionMenuItem menuItem = new ExtensionMenuItem
                        {
                            Id = candidate.Entry.Id + ".install",
                            Text = isUpdate ? $"Update {candidate.DisplayName}…" : $"Install {candidate.DisplayName}…",
                            Tooltip = isUpdate
                                ? $"A build of {candidate.DisplayName} matching this version of FendeVio16 is available. The copy you have was built for a different version."
                                : $"Download {candidate.DisplayName} and make it available the next time you start FendeVio16."
                        };
                        // A minimal manifest with only the id and name is built, because an
                        // install candidate has no loaded manifest.
                        var manifest = new ExtensionManifest { Id = candidate.Entry.Id, Name = candidate.DisplayName };
                        menuItems.Add(CreateExtensionMenuItem(manifest, menuItem, candidate));
                    }

                    HasExtensions = menuItems.Any();
                });
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not check for installable extensions");
            }
        }

        /// <summary>
        /// Creates the view model for an extension menu entry and, when the entry names one, binds
        /// it to a host command.
        /// </summary>
        private ExtensionMenuItemViewModel CreateExtensionMenuItem(ExtensionManifest manifest, ExtensionMenuItem menuItem, ExtensionInstallCandidate installCandidate = null)
        {
            // A logger is resolved from the container for each item. The item also gets the
            // services it needs to load or install its extension.
            var viewModel = new ExtensionMenuItemViewModel(_extensionService, _extensionInstaller, MessageDialog, RegionManager, _containerProvider.Resolve<ILogger<ExtensionMenuItemViewModel>>())
            {
                Manifest = manifest,
                MenuItem = menuItem,
                InstallCandidate = installCandidate
            };

            if (!string.IsNullOrWhiteSpace(menuItem.HostCommand))
            {
                // Lookup ignores case. An unknown name is logged and the item keeps its own
                // default command.
                if (HostCommands.TryGetValue(menuItem.HostCommand, out var hostCommand))
                {
                    viewModel.Command = hostCommand;
                }
                else
                {
                    _logger.LogWarning(
                        "Extension menu item {MenuItemId} names unknown host command {HostCommand}",
                        menuItem.Id, menuItem.HostCommand);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// The commands a manifest's <c>hostCommand</c> can name, built on first use and cached.
        /// </summary>
        private IReadOnlyDictionary<string, ICommand> HostCommands => _hostCommands ??=
            new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
            {
                ["OpenElevationFabrication3D"] = OpenElevationFabrication3DCommand,
                ["ProcessAllElevationFabrication"] = ProcessAllElevationFabricationCommand
            };

        /// <summary>
        /// Loads the named extension if it is discovered but not yet loaded. Returns <c>false</c>,
        /// after telling the user, when the extension is not installed or fails to load.
        /// </summary>
        private async Task<bool> EnsureExtensionLoadedAsync(string extensionId, string displayName)
        {
            // Already loaded returns true at once, without consulting discovery.
            if (_extensionService.IsExtensionLoaded(extensionId))
            {
                return true;
            }

            // Only discovered extensions can be loaded. Any other id produces the "isn't
            // installed" message.
            if (!_extensionService.GetDiscoveredExtensions().TryGetValue(extensionId, out var extension))
            {
                MessageDialog.ShowMessage($"The {displayName} extension isn't installed.", $"{displayName} unavailable");
                return false;
            }

            // Exceptions from loading are not caught here. They reach the caller, and both callers
            // in this class catch them.
            if (!await _extensionService.LoadExtensionAsync(extension))
            {
                MessageDialog.ShowMessage($"The {displayName} extension failed to load.", $"{displayName} unavailable");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the message that another user has opened the job, then publishes CloseJobEvent
        /// with no payload.
        /// </summary>
        private void RunTestEvent()
        {
            MessageDialog.ShowMessage("This job has been opened by another user.");
            EventAggregator.GetEvent<CloseJobEvent>().Publish();
        }
    }
}
