/*
 * Adds the editor's menu commands: showing sample errors, exporting and importing roaming user
 * settings as JSON, opening folders and web pages, copying and clearing job data, switching
 * rendering and GPU preferences with a restart, exporting elevations to CAD, and opening drawing,
 * cover page, about and report windows. Each command is a Prism DelegateCommand built on the first
 * read of its property, cached in a backing field and bound to a private handler. Most handlers
 * wrap their work in try/catch, so failures end as a toast, a message dialog or an error logger
 * call. Several handlers read the app service's Job and JobDataCache. The rendering and GPU
 * toggles change a preference, confirm the change took effect, and only then restart the app.
 */
using ToastNotifications.Messages;
using AutoMapper;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using FendeVio.Modules.Main.Helpers;
using FendeVio.UI.Main;
using FendeVio.UI.Main.Services;
using FendeVio.UI.Main.UI.Feedback;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Services.Client;
using ToastNotifications;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Utils;
using FendeVio.UI.Main.Utils;
using System.ComponentModel;
using System.Windows;
using System.Threading.Tasks;
using FendeVio.Core;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Data.Contracts;
using FendeVio.Data.Repositories;
using FendeVio.Models;
using FendeVio.Processing;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.ShopDrawings;
using System.IO;
using FendeVio.UI.Common;
using FendeVio.UI.Common.MVVM;

namespace FendeVio.Modules.Main.UI.Editor
{
	public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
	{
		/// <summary>
		/// Builds an ApiException with status 500 and a fixed problem-details JSON body, then shows
		/// it through ShowTestException. The exception never leaves this method.
		/// </summary>
		private void ThrowApiServerError()
		{
			// The body is a JSON problem-details document whose detail and exceptionDetails
			// describe a deserialization error. It is passed as the exception's response text
			// without being parsed here.
			var ex = BuildApiException(
				500,
				"{\"type\":\"https://httpstatuses.io/500\",\"title\":\"Internal Server Error\",\"status\":500,\"detail\":\"An error occurred while deserializing the Job property of class FendeVio.Models.JobModel: An error occurred while deserializing the ReportHeaderMapping property of class FendeVio.Models.Job: Expected a nested document representing the serialized form of a FendeVio.Models.ReportHeaderMapping value, but found a value of type Array instead.\",\"exceptionDetails\":[{\"message\":\"Expected a nested document representing the serialized form of a FendeVio.Models.ReportHeaderMapping value, but found a value of type Array instead.\",\"type\":\"MongoDB.Bson.Serialization.BsonSerializationException\",\"raw\":\"MongoDB.Bson.Serialization.BsonSerializationException: Expected a nested document... at FendeVio.Server.Controllers.JobsController.Get()\"}]}"
			);
			ShowTestException(ex);
		}

		/// <summary>
		/// Throws the given exception and catches it again straight away. Throwing fills in its
		/// stack trace before MessageDialog.ShowException shows it.
		/// </summary>
		private void ShowTestException(Exception exception)
		{
			// ErrorLogger.Chatch sends a new api call and if there is no network connection
			//   that api call throws an exception, hiding the first exception.
			try
			{
				// Rethrowing with "throw exception" sets the stack trace to this point. An
				// exception that was built but never thrown has an empty trace.
				throw exception;
			}
			catch (Exception ex)
			{
				MessageDialog.ShowException(ex);
			}
		}

		/// <summary>
		/// Calling ToString on a null reference raises a NullReferenceException at run time. This
		/// method does not catch it.
		/// </summary>
		private static void ThrowRealRuntimeError()
		{
			((object)null).ToString();
		}

		/// <summary>
		/// Formats the message from the status code, so 500 gives "The HTTP status code of the
		/// response was not expected (500).". The headers dictionary is empty and the final
		/// constructor argument is null.
		/// </summary>
		private static FendeVio.Data.Contracts.ApiException BuildApiException(int statusCode, string response)
		{
			return new FendeVio.Data.Contracts.ApiException(
				$"The HTTP status code of the response was not expected ({statusCode}).",
				statusCode,
				response,
				new Dictionary<string, IEnumerable<string>>(),
				null
			);
		}

		/// <summary>
		/// Backing field for the lazily created command. The ?? assignment below builds the command
		/// on the first read and returns the same instance on every later read; the other command
		/// properties here work the same way.
		/// </summary>
		private DelegateCommand _testWindowCommand;

		public DelegateCommand TestWindowCommand =>
			_testWindowCommand ?? (_testWindowCommand = new DelegateCommand(TestWindow));

		void TestWindow()
		{
			// Shows the socket-exception dialog directly. No exception is thrown or logged.
			MessageDialog.SocketException();
		}

		private DelegateCommand _exportUserSettingsCommand;

		public DelegateCommand ExportUserSettingsCommand =>
			_exportUserSettingsCommand ?? (_exportUserSettingsCommand = new DelegateCommand(ExportUserSettings));

		/// <summary>
		/// async void, so every failure must be caught inside. Flow: prompt for an id, fetch the
		/// settings, ask for a target file, then write indented JSON.
		/// </summary>
		private async void ExportUserSettings()
		{
			try
			{
				var fields = new Dictionary<string, string>
				{
					{"User ID", ""}, // default blank
				};
				// Returns null when the dialog is cancelled. Otherwise it returns a dictionary
				// keyed by the same field labels used in the fields dictionary.
				var result = MessageDialog.InputModal(
					"Export User Settings",
					fields,
					"Export",
					"Enter the User ID (MongoDB ObjectId) to export settings for.\nLeave blank to export your own settings:"
				);

				if (result == null) return;

				// The trimmed text is sent as is, so a blank entry reaches GetByUserIdAsync as an
				// empty string. The suggested file name then becomes "UserSettings-.json".
				string userId = result["User ID"]?.Trim();

				// Fetch settings (admin endpoint)
				var settings = await _apiClient.RoamingUserSettings.GetByUserIdAsync(userId);

				// A null result means the server returned no settings for that id. The user gets
				// an error toast and no file dialog opens.
				if (settings == null)
				{
					ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster,
						$"No settings found for user ID: {userId}");
					return;
				}

				string fileName = _fileService.SaveFileDialog(
					"json files (*.json)|*.json|All files (*.*)|*.*",
					$"UserSettings-{userId}.json");

				// A null path means the save dialog was cancelled, so nothing is written.
				if (fileName == null) return;

				// Serialize and save to file
				string json = Newtonsoft.Json.JsonConvert.SerializeObject(settings,
					Newtonsoft.Json.Formatting.Indented);
				// Overwrites the file if it exists; the save dialog chose the path.
				System.IO.File.WriteAllText(fileName, json);

				// The success toast offers an action to open the saved file's location through the
				// file service.
				Toaster.ShowSuccessfulExportWithOpenFileLocationAction(fileName, _fileService);
			}
			catch (UnauthorizedAccessException)
			{
				// Kept separate so a permission refusal shows the admin-access message. Every
				// other exception also goes to the error logger.
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster,
					"Admin access required to export user settings.");
			}
			catch (Exception ex)
			{
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Error exporting settings: {ex.Message}");
				await _errorLogger.Catch(ex, true);
			}
		}

		private DelegateCommand _importUserSettingsCommand;

		public DelegateCommand ImportUserSettingsCommand =>
			_importUserSettingsCommand ?? (_importUserSettingsCommand = new DelegateCommand(ImportUserSettings));

		/// <summary>
		/// Replaces the current roaming settings with a JSON file. It needs a typed confirmation, a
		/// chosen file and a non-null parse result, and stops quietly or with a toast when any of
		/// these is missing.
		/// </summary>
		private async void ImportUserSettings()
		{
			try
			{
				var fields = new Dictionary<string, string>
				{
					{"Type 'CONFIRM' to proceed", ""},
				};
				var result = MessageDialog.InputModal(
					"⚠️ Import User Settings - WARNING",
					fields,
					"Continue",
					"This will REPLACE your current settings with the imported settings.\nYour current configuration will be lost.\n\nType 'CONFIRM' to proceed:"
				);

				if (result == null) return;

				// Trimmed and upper-cased before comparing, so " confirm " passes while
				// "CONFIRMED" or an empty field is rejected.
				string confirmation = result["Type 'CONFIRM' to proceed"]?.Trim().ToUpper();
				if (confirmation != "CONFIRM")
				{
					ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster,
						"You must type 'CONFIRM' to proceed with import.");
					return;
				}

				string filePath = _fileService.OpenFileDialog(
					"json files (*.json)|*.json|All files (*.*)|*.*");

				if (filePath == null) return;

				// Malformed JSON makes DeserializeObject throw. That lands in the catch below,
				// which shows the parser message in a toast.
				string json = System.IO.File.ReadAllText(filePath);
				var importedSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<RoamingUserSettings>(json);

				// Newtonsoft returns null for an empty file or for a file holding only null, so
				// those cases are reported as unparsable.
				if (importedSettings == null)
				{
					ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster,
						"Failed to parse settings file. File may be corrupted.");
					return;
				}

				// Preserve identity fields
				var currentSettings = _userSettingsService.RoamingUserSettings;
				// Copying Id and UserId from the current settings means the save overwrites this
				// user's record, even when the file came from another user's export.
				importedSettings.Id = currentSettings.Id;
				importedSettings.UserId = currentSettings.UserId;

				// Save to LiteDB
				await _userSettingsService.SaveRoamingUserSettings(importedSettings);

				// Prevent layout collector from overwriting imported layout on next save cycle
				SuspendLayoutSaving = true;

				// The layout is only applied after a restart, because this method saves settings
				// but does not reload the UI.
				ToastNotifications.Messages.SuccessExtensions.ShowSuccess(Toaster, $"User settings imported successfully.\n\nLayout saving is suspended for this session to preserve the imported layout.\nRestart the application to see the imported layout.");
			}
			catch (Exception ex)
			{
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Error importing settings: {ex.Message}");
				await _errorLogger.Catch(ex, true);
			}
		}

		private DelegateCommand _openFormPositionsFolderCommand;

		public DelegateCommand OpenFormPositionsFolderCommand =>
			_openFormPositionsFolderCommand ?? (_openFormPositionsFolderCommand = new DelegateCommand(OpenFormPositionsFolder));

		/// <summary>
		/// Opens the folder that holds the form positions file in the shell, or shows a toast if
		/// that folder is missing.
		/// </summary>
		private void OpenFormPositionsFolder()
		{
			try
			{
				var formPositionsPath = _formSettingsService.FormPositionsFilePath;
				// Expands environment variables in the stored path. For example
				// "%TEMP%\Forms\positions.xml" becomes the full temp path, and GetDirectoryName
				// then drops the file name.
				var expandedPath = System.Environment.ExpandEnvironmentVariables(formPositionsPath);
				var folderPath = System.IO.Path.GetDirectoryName(expandedPath);

				if (System.IO.Directory.Exists(folderPath))
				{
					// UseShellExecute = true lets the shell open a folder path in the file
					// explorer rather than starting it as an executable.
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
					{
						FileName = folderPath,
						UseShellExecute = true
					});
				}
				else
				{
					ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Form positions folder does not exist: {folderPath}");
				}
			}
			catch (Exception ex)
			{
				// Errors from path handling or from starting the process become a toast only; they
				// are not passed to the error logger.
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Error opening form positions folder: {ex.Message}");
			}
		}

		private DelegateCommand _openLogFolderCommand;

		public DelegateCommand OpenLogFolderCommand =>
			_openLogFolderCommand ?? (_openLogFolderCommand = new DelegateCommand(OpenLogFolder));

		private void OpenLogFolder()
		{
			try
			{
				// GetTempPath returns the current user's temp folder with a trailing separator,
				// and Path.Combine joins the two subfolder names onto it.
				var tempPath = Path.GetTempPath();
				// The folder is %TEMP%\FendeVio\v16. When it does not exist, a toast is shown
				// instead of opening the shell.
				var folderPath = Path.Combine(tempPath, "FendeVio", "v16");

				if (Directory.Exists(folderPath))
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
					{
						FileName = folderPath,
						UseShellExecute = true
					});
				}
				else
				{
					ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Log folder does not exist: {folderPath}");
				}
			}
			catch (Exception ex)
			{
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, $"Error opening log folder: {ex.Message}");
			}
		}

		private DelegateCommand _copyDatasetIdAndJobIdCommand;

		/// <summary>
		/// CanExecute needs both an open job and a loaded job data cache. ObservesProperty
		/// re-checks it only when HasOpenJob raises a change notification.
		/// </summary>
		public DelegateCommand CopyDatasetIdAndJobIdCommand =>
			_copyDatasetIdAndJobIdCommand ?? (_copyDatasetIdAndJobIdCommand = new DelegateCommand(CopyToClipboard,
					() => HasOpenJob && _appService.JobDataCache is not null)
				.ObservesProperty(() => HasOpenJob));

		/// <summary>
		/// Copies the job's id and dataset id as a MongoDB-shell style filter document. If Job is
		/// null it silently does nothing.
		/// </summary>
		private void CopyToClipboard()
		{
			try
			{
				if (Job is not null)
				{
					// Doubled braces in the interpolated string give literal braces. With
					// DatasetId "a1" and Id "b2" the text is { "datasetId": ObjectId("a1"), "_id":
					// ObjectId("b2") } spread over four lines.
					System.Windows.Clipboard.SetText($"{{\r\n    \"datasetId\": ObjectId(\"{Job.DatasetId}\"),\r\n    \"_id\": ObjectId(\"{Job.Id}\")\r\n}}");
					QuickToaster?.ShowSuccess("Copied " + Job.Name + " Id and related dataset Id");
				}
			}
			catch (Exception ex)
			{
				// The returned task is not awaited, so this handler does not wait for the logger.
				_errorLogger.Catch(ex, true);
			}
		}

		private DelegateCommand _clearFirstElevationMetadataCommand;

		public DelegateCommand ClearFirstElevationMetadataCommand =>
			_clearFirstElevationMetadataCommand ?? (_clearFirstElevationMetadataCommand = new DelegateCommand(
					ClearFirstElevationMetadata, () => HasOpenJob && _appService.JobDataCache is not null)
				.ObservesProperty(() => HasOpenJob));

		/// <summary>
		/// Sets Metadata to null on one elevation in the job data cache. ExportElevations skips
		/// elevations whose cached Metadata is null, so a cleared elevation is left out of the next
		/// export's metadata.
		/// </summary>
		private void ClearFirstElevationMetadata()
		{
			try
			{
				if (_appService.JobDataCache is null)
				{
					QuickToaster?.ShowError("No job data cache available.");
					return;
				}

				// Get the first elevation data cache
				var firstElevation = _appService.JobDataCache.Elevations.Values.FirstOrDefault();
				if (firstElevation is null)
				{
					QuickToaster?.ShowError("No elevations found in the job.");
					return;
				}

				// Clear the metadata
				firstElevation.Metadata = null;

				QuickToaster?.ShowSuccess($"Cleared metadata for elevation '{firstElevation.Mark}'");
			}
			catch (Exception ex)
			{
				_errorLogger.Catch2(ex, modal: true);
			}
		}

		/// <summary>
		/// Menu header for the hardware acceleration toggle. Read at open/bind-time, so
		/// it tracks the CURRENT process state and is correct on the post-restart
		/// instance. In software-only mode the action turns acceleration ON; otherwise
		/// it turns it OFF.
		/// </summary>
		public string HardwareAccelerationMenuHeader =>
			SoftwareRenderingMode.IsSoftwareOnly
				? "Enable Hardware Acceleration..."
				: "Disable Hardware Acceleration...";

		/// <summary>
		/// Menu header for the high-performance GPU toggle. Reads the CURRENTLY
		/// EFFECTIVE preference so it is correct on a post-restart instance: if the
		/// pref is on, offer to restore the default; otherwise offer to turn it on.
		/// </summary>
		public string HighPerformanceGpuMenuHeader =>
			UserGpuPreference.Read().State == UserGpuPreferenceState.HighPerformance
				? "Use Default GPU..."
				: "Use High Performance GPU...";

		/// <summary>
		/// The two toggle commands have no CanExecute, so they are always enabled. Each decides its
		/// direction from the current state when it runs.
		/// </summary>
		private DelegateCommand _toggleSoftwareRenderingCommand;

		public DelegateCommand ToggleSoftwareRenderingCommand =>
			_toggleSoftwareRenderingCommand ?? (_toggleSoftwareRenderingCommand = new DelegateCommand(ToggleSoftwareRendering));

		private DelegateCommand _toggleHighPerformanceGpuCommand;

		public DelegateCommand ToggleHighPerformanceGpuCommand =>
			_toggleHighPerformanceGpuCommand ?? (_toggleHighPerformanceGpuCommand = new DelegateCommand(ToggleHighPerformanceGpu));

		private DelegateCommand _sendSystemInformationCommand;

		public DelegateCommand SendSystemInformationCommand =>
			_sendSystemInformationCommand ?? (_sendSystemInformationCommand = new DelegateCommand(SendSystemInformation));

		/// <summary>
		/// Flips the DisableHardwareAcceleration local setting in the direction shown by
		/// HardwareAccelerationMenuHeader. It reads the setting back and restarts only if the
		/// stored value now matches the requested mode.
		/// </summary>
		private void ToggleSoftwareRendering()
		{
			try
			{
				if (SoftwareRenderingMode.IsSoftwareOnly)
				{
					// Currently software-only -> offer to turn hardware acceleration back ON.
					// Verify the write before restarting, so we never tell the user it will
					// restart when the write actually failed.
					if (!MessageDialog.Prompt("FendeVio is currently drawing without hardware acceleration.\r\n\r\nIt will now restart and turn hardware acceleration back on.\r\n\r\nAny unsaved changes will be lost when the app restarts. Restart now?",
							"Enable Hardware Acceleration"))
					{
						return;
					}

					// Writing false and then reading true means the write did not take. The method
					// then shows a message and returns before RestartApp.
					_localUserSettingsService.SaveLocalSetting(LocalSettingConstants.DisableHardwareAcceleration, false);
					if (IsDisableHardwareAccelerationSettingEnabled())
					{
						MessageDialog.ShowMessage("Hardware acceleration could not be turned on. Please contact CALVOBEX support.", "Enable Hardware Acceleration");
						return;
					}
				}
				else
				{
					// Normal (hardware) mode -> offer to turn hardware acceleration OFF.
					if (!MessageDialog.Prompt("FendeVio will restart with hardware acceleration turned off and draw using software rendering. The app may feel slower while this is off.\r\n\r\nChoose Enable Hardware Acceleration to turn it back on.\r\n\r\nAny unsaved changes will be lost when the app restarts. Restart now?",
							"Disable Hardware Acceleration"))
					{
						return;
					}

					// Same check as the other branch: after writing true, the read-back must be
					// true or the restart is skipped.
					_localUserSettingsService.SaveLocalSetting(LocalSettingConstants.DisableHardwareAcceleration, true);
					if (!IsDisableHardwareAccelerationSettingEnabled())
					{
						MessageDialog.ShowMessage("Hardware acceleration could not be turned off. Please contact CALVOBEX support.", "Disable Hardware Acceleration");
						return;
					}
				}

				// Reached only after a confirmed prompt and a verified write. Every early return
				// above leaves the process running unchanged.
				SoftwareRenderingMode.RestartApp();
			}
			catch (Exception ex)
			{
				// Non-modal logging, because nothing in this method has changed state unless the
				// restart itself failed.
				_errorLogger.Catch(ex, modal: false);
			}
		}

		/// <summary>
		/// Toggles the Windows GPU preference for this app, then restarts so Windows
		/// re-applies the preference for this process. On OFF, removes the preference
		/// (restores the Windows default).
		/// </summary>
		private void ToggleHighPerformanceGpu()
		{
			try
			{
				// If the store could not even be read, refuse to touch it rather than
				// write blind.
				var snapshot = UserGpuPreference.Read();
				// Unknown means the preference could not be read. Both the enable and restore
				// paths are skipped.
				if (snapshot.State == UserGpuPreferenceState.Unknown)
				{
					MessageDialog.ShowMessage("FendeVio could not read Windows' GPU preference for this app. Please contact CALVOBEX support.", "GPU Preference");
					return;
				}

				// Every state other than HighPerformance and Unknown goes to the enable branch
				// below.
				if (snapshot.State == UserGpuPreferenceState.HighPerformance)
				{
					// Currently on -> offer to remove it (restore the Windows default).
					if (!MessageDialog.Prompt("FendeVio is currently requesting Windows' high-performance GPU.\r\n\r\nIt will now restart and let Windows choose the GPU again.\r\n\r\nAny unsaved changes will be lost when the app restarts. Restart now?",
							"Use Default GPU"))
					{
						return;
					}

					// Do not restart unless the preference was actually removed.
					if (!UserGpuPreference.TryRestoreDefault())
					{
						MessageDialog.ShowMessage("The high-performance GPU preference could not be turned off. Please contact CALVOBEX support.", "Use Default GPU");
						return;
					}
				}
				else
				{
					// Not enabled -> offer to turn it ON.
					if (!MessageDialog.Prompt("FendeVio will restart and ask Windows to use the high-performance GPU for this app.\r\n\r\nChoose Use Default GPU to remove that preference.\r\n\r\nAny unsaved changes will be lost when the app restarts. Restart now?",
							"Use High Performance GPU"))
					{
						return;
					}

					// Only restart if the preference is verifiably in place.
					if (!UserGpuPreference.TryEnableHighPerformance())
					{
						MessageDialog.ShowMessage("The high-performance GPU preference could not be turned on. Please contact CALVOBEX support.", "Use High Performance GPU");
						return;
					}
				}

				// Restart so the OS applies the new preference to this process.
				SoftwareRenderingMode.RestartApp();
			}
			catch (Exception ex)
			{
				_errorLogger.Catch(ex, modal: false);
			}
		}

		/// <summary>
		/// Gathers and sends the troubleshooting diagnostics via the
		/// TroubleshootingDiagnosticsService, which reports the busy state and message
		/// while it runs.
		/// </summary>
		private async void SendSystemInformation()
		{
			try
			{
				// The service is resolved from the container on each call rather than held in a
				// field. The callback lets the service drive this view model's busy indicator.
				await _containerProvider.Resolve<TroubleshootingDiagnosticsService>()
					.SendAsync((busy, message) =>
					{
						IsBusy = busy;
						BusyMessage = message;
					});
			}
			catch (Exception ex)
			{
				_errorLogger.Catch2(ex, modal: false);
			}
		}

		/// <summary>
		/// Reads the DisableHardwareAcceleration setting, which may come back as a bool or a
		/// string. A bool is returned as is; a string counts only if it equals "True" ignoring
		/// case, so "TRUE" gives true and "yes" gives false. Any other value, including null, gives
		/// false.
		/// </summary>
		private bool IsDisableHardwareAccelerationSettingEnabled()
		{
			var rawValue = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.DisableHardwareAcceleration, false);

			if (rawValue is bool boolValue)
				return boolValue;

			return rawValue is string stringValue
				&& String.Equals(stringValue, Boolean.TrueString, StringComparison.OrdinalIgnoreCase);
		}

		protected DelegateCommand _refresh;

		public DelegateCommand RefreshCommand =>
			_refresh ?? (_refresh = new DelegateCommand(Refresh));

		/// <summary>
		/// Does nothing when no elevation is active. Otherwise it flags the active model as dirty
		/// before awaiting ProcessActiveElevation.
		/// </summary>
		async void Refresh()
		{
			if (_appService.ActiveElevation == null) return;
			_appService.ActiveElevation.Model.IsDirty = true;
			await _appService.ProcessActiveElevation();
		}

		private DelegateCommand _openShopDrawingsCommand;

		public DelegateCommand OpenShopDrawingsCommand =>
			_openShopDrawingsCommand ?? (_openShopDrawingsCommand = new DelegateCommand(OpenShopDrawings));

		/// <summary>
		/// The page view is tracked before the job check, so it is recorded even when no job is
		/// open and no window opens.
		/// </summary>
		private void OpenShopDrawings()
		{
			try
			{
				_telemetry.TrackPageView(TrackedPages.ShopDrawings.DescriptionAttr());

				if (Job == null) return;

				// Throwing here sends a missing WindowManager to the modal error logger through
				// the catch below.
				if (WindowManager == null)
					throw new NullReferenceException("WindowManager was not set in OpenShopDrawings");

				// Wrap elevations with the job's framing systems
				List<ElevationWrapper> elevationWrappers = new List<ElevationWrapper>();
				// Each elevation gets the framing system whose Id equals its FrameId. If none
				// matches, FramingSystem stays null; if several match, the first one in the list
				// is used.
				foreach (Elevation elevation in Job.Elevations)
				{
					var frameId = elevation.FrameId;
					elevationWrappers.Add(new ElevationWrapper(elevation)
					{
						FramingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == frameId)
					});
				}

				// The wrapper list goes to the dialog as the "elevationWrappers" navigation
				// parameter.
				WindowManager.ShowDialog("ShopDrawingsView", new NavigationParameters
				{
					{"elevationWrappers", elevationWrappers}
				});
			}
			catch (Exception e)
			{
				_errorLogger.Catch(e, true);
			}
		}

		private DelegateCommand _openCoverPageViewCommand;

		public DelegateCommand OpenCoverPageViewCommand =>
			_openCoverPageViewCommand ?? (_openCoverPageViewCommand = new DelegateCommand(OpenCoverPageView));

		/// <summary>
		/// WindowManager is not checked here, so a null value surfaces as an exception that is
		/// passed to Catch2 as a modal error.
		/// </summary>
		private void OpenCoverPageView()
		{
			try
			{
				// Open modally
				WindowManager.ShowDialog("CoverPageView");
			}
			catch (Exception exception)
			{
				_errorLogger.Catch2(exception, modal: true);
			}
		}

		private DelegateCommand _openGlassDrawingsCommand;
		public DelegateCommand OpenGlassDrawingsCommand =>
			_openGlassDrawingsCommand ?? (_openGlassDrawingsCommand = new DelegateCommand(OpenGlassDrawings));

		/// <summary>
		/// Builds the elevation wrappers the same way as OpenShopDrawings, minus the telemetry
		/// call, and opens the glass drawings dialog instead.
		/// </summary>
		private void OpenGlassDrawings()
		{
			try
			{
				if (Job == null) return;

				if (WindowManager == null)
					throw new NullReferenceException("WindowManager was not set in OpenGlassDrawings");

				// Wrap elevations with the job's framing systems
				List<ElevationWrapper> elevationWrappers = new List<ElevationWrapper>();
				foreach (Elevation elevation in Job.Elevations)
				{
					var frameId = elevation.FrameId;
					elevationWrappers.Add(new ElevationWrapper(elevation)
					{
						FramingSystem = Job.FramingSystems.FirstOrDefault(fs => fs.Id == frameId)
					});
				}

				WindowManager.ShowDialog("GlassDrawingsView", new NavigationParameters
				{
					{"elevationWrappers", elevationWrappers}
				});
			}
			catch (Exception e)
			{
				_errorLogger.Catch(e, true);
			}
		}

		private DelegateCommand _exportElevationsCommand;
		public DelegateCommand ExportElevationsCommand =>
			_exportElevationsCommand ?? (_exportElevationsCommand = new DelegateCommand(ExportElevations));

		/// <summary>
		/// Exports all of the job's elevations to one DWG or DXF file. Steps: gather settings and
		/// glass colors, build the exporter, collect cached metadata, pick the file, download
		/// assembly detail CAD files, build the document off the UI thread, then write it.
		/// </summary>
		private async void ExportElevations()
		{
			try
			{
				Job? job = _appService.Job;
				JobDataCache? jobCache = _appService.JobDataCache;
				if (job == null) throw new InvalidOperationException("job cannot be null");
				if (jobCache == null) throw new InvalidOperationException("jobCache cannot be null");

				// Settings come from the API client here, not from the locally held user settings
				// service.
				RoamingUserSettings settings = await _apiClient.RoamingUserSettings.GetAsync();

				if (job.Vendor == null)
				{
					throw new InvalidOperationException("Vendor was not set on the job properly.");
				}

				// Resolve glass type colors from the job's custom types, then from the team's
				// predefined colors. The custom collection is null on older jobs, so guard it.
				var glassTypeColors = new Dictionary<string, System.Drawing.Color>();
				// Only glass types with a DisplayColor are added, keyed by glass type Id.
				foreach (var glassType in (job.CustomGlassTypes ?? new List<FendeVio.Models.GlassType>())
					.Where(g => g.DisplayColor != null))
				{
					glassTypeColors[glassType.Id] = glassType.DisplayColor!.Value;
				}

				TeamWbpSettings? teamWbpSettings = await _userSettingsService.GetTeamWbpSettingsAsync();

				// Team predefined colors.
				var calvobexPredefinedColors = teamWbpSettings?.PredefinedGlassTypeColors;
				if (calvobexPredefinedColors is not null)
				{
					foreach (var kvp in calvobexPredefinedColors)
					{
						// Team colors are written after the job's custom colors, so a key in both
						// wins with the team value. Job "G1" red plus team "G1" blue gives blue.
						glassTypeColors[kvp.Key] = kvp.Value;
					}
				}

				// A missing team settings object falls back to the default layer configuration and
				// default(handing convention). The units come from the vendor's IsMetric flag.
				ElevationDrawingExporter exporter = new(job,
					settings.GetShopDrawingLayerSettings(teamWbpSettings
						?.DrawingSettingsConfigurations),
					job.Vendor.IsMetric, glassTypeColors, teamWbpSettings?.HandingConvention ?? default,
					settings.EditorSettings.ExportInvisibleLayers);

				// Build MetadataCollection from all elevations in the job,
				// regardless of whether they're currently in the grid
				var metadataCollection = new List<ElevationMetadata>(jobCache.Elevations.Count);
				// Walks job.Elevations, so the list follows job order. An elevation with no cache
				// entry or with null Metadata is skipped; three elevations with one uncached give
				// two entries.
				foreach (var elev in job.Elevations)
				{
					if (jobCache.Elevations.TryGetValue(elev.Id, out var cache) && cache.Metadata != null)
					{
						metadataCollection.Add(cache.Metadata);
					}
				}
				var metadataCol = metadataCollection;
				// The suggested name is the job name trimmed, with double quotes and backslashes
				// removed, so ' A "B" \C ' becomes 'A B C'.
				string? filePath = _fileService.SaveFileDialog("AutoCAD .dwg|*.dwg|AutoCAD .dxf|*.dxf",
					job.Name.Trim().Replace("\"", string.Empty).Replace("\\", string.Empty));
				if (filePath == null) return;
				// A chosen name ending in neither .dwg nor .dxf gets .dwg appended, so "Tower" is
				// saved as "Tower.dwg".
				if (!filePath.EndsWith(".dwg") && !filePath.EndsWith(".dxf"))
				{
					filePath += ".dwg";
				}
				// The handler ignores every message, so the Report calls below have no visible
				// effect.
				IProgress<string> progress = new Progress<string>(msg => { });

				// Get the list of elevations to export
				var elevationsToExport = job.Elevations;

				// Download those assembly detail files specifically (not all job details)
				var assemblyDetailCompiler = new AssemblyDetailCompiler();
				// Only the detail file keys needed by these elevations are requested. Those files
				// are then downloaded as CAD file instances.
				var assemblyDetailFileKeys = assemblyDetailCompiler.GetAssemblyDetailFileKeysForElevations(job, elevationsToExport);
				var cadFiles = (await _apiClient.CadDetails.GetAllCadDetailsAsCadFileInstances(
					job, assemblyDetailFileKeys)).ToList();

				// Compile into ElevationDetail objects
				var elevationDetails = assemblyDetailCompiler.CompileAssemblyDetailFilesIntoElevationDetails(job, elevationsToExport, cadFiles);

				// Document creation runs on a thread-pool thread and cannot be cancelled. The file
				// write after the await runs on the calling context.
				devDept.Eyeshot.DesignDocument designDocument = await Task.Run(() => exporter.CreateDocumentWithElevations(metadataCol, progress, CancellationToken.None, elevationDetails));
				progress.Report("Writing model to file.");
				// WriteAutodesk writes the document to filePath; DoWork runs the translation
				// synchronously.
				new devDept.Eyeshot.Translators.WriteAutodesk(new devDept.Eyeshot.Translators.WriteAutodeskParams(designDocument), filePath).DoWork();
				progress.Report("Export complete.");

				Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
			}
			catch (Exception ex)
			{
				// Check the main exception
				if (ex.Message.Contains("eFileSharingViolation"))
				{
					QuickToaster?.ShowError("Could not save because the file is open in another program.");
					return;
				}

				_errorLogger.Catch2(ex, true);
			}
		}

		private DelegateCommand _openAboutCommand;
		public DelegateCommand OpenAboutCommand =>
			_openAboutCommand ?? (_openAboutCommand = new DelegateCommand(OpenAboutView));

		private void OpenAboutView()
		{
			NavigationParameters parameters = new NavigationParameters();
			// The entry assembly's version is passed to the dialog under the "AppVersion" key.
			parameters.Add("AppVersion", System.Reflection.Assembly.GetEntryAssembly().GetName().Version);

			WindowManager.ShowDialog("AboutView", parameters);
			// Starts an update check after ShowDialog returns; the returned task is not awaited.
			_appUpdateCheckService.CheckNowAsync();
		}

		private DelegateCommand _openSupportCommand;
		public DelegateCommand OpenSupportCommand =>
			_openSupportCommand ?? (_openSupportCommand = new DelegateCommand(OpenSupport));

		private DelegateCommand _openLeaveFeedbackCommand;
		public DelegateCommand OpenLeaveFeedbackCommand =>
			_openLeaveFeedbackCommand ?? (_openLeaveFeedbackCommand = new DelegateCommand(OpenLeaveFeedback));

		private DelegateCommand _openBugReportCommand;
		public DelegateCommand OpenBugReportCommand =>
			_openBugReportCommand ?? (_openBugReportCommand = new DelegateCommand(OpenBugReport));

		private DelegateCommand _reportIssueCommand;
		public DelegateCommand ReportIssueCommand =>
			_reportIssueCommand ?? (_reportIssueCommand = new DelegateCommand(ReportIssue));

		private DelegateCommand _startTrainingVideosCommand;
		public DelegateCommand StartTrainingVideosCommand =>
			_startTrainingVideosCommand ?? (_startTrainingVideosCommand = new DelegateCommand(StartTrainingVideos));

		/// <summary>
		/// Opens the support portal in the user's web browser.
		/// </summary>
		public void OpenSupport()
		{
			// UseShellExecute = true makes the shell open the address in the default browser.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
			{
				FileName = "https://support.example/",
				UseShellExecute = true
			});
		}

		private void OpenLeaveFeedback()
		{
			// The page view is recorded before the browser is launched.
			_telemetry.TrackPageView(TrackedPages.LeaveFeedback.DescriptionAttr());
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
			{
				FileName = "https://feedback.example/",
				UseShellExecute = true
			});
		}

		private void OpenBugReport()
		{
			_telemetry.TrackPageView(TrackedPages.BugReport.DescriptionAttr());
			// Opens the bug report window with Show, unlike the ShowDialog calls used elsewhere in
			// this file.
			WindowManager.Show("BugReportView");
		}

		private void ReportIssue()
		{
			// Vendor?.Name gives a null vendor name when no vendor is set.
			var parameters = new NavigationParameters
			{
				{
					"request",
					new SystemConfigurationIssueReportNavigationRequest(vendorName: Vendor?.Name)
				}
			};

			// The result is cast and discarded. The cast throws InvalidCastException if ShowDialog
			// returns another non-null type, and a null result passes.
			_ = (SystemConfigurationIssueReportView)WindowManager.ShowDialog(
				"SystemConfigurationIssueReportView", parameters);
		}

		private void StartTrainingVideos()
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
				{
					FileName = "https://training.example/training",
					UseShellExecute = true
				});
			}
			catch (Exception ex)
			{
				// A failure to launch the browser is shown as a toast with the exception's message
				// and is not logged.
				ToastNotifications.Messages.ErrorExtensions.ShowError(QuickToaster, ex.Message);
			}
		}
	}
}
