/*
 * Finds queued crash dumps, asks the user whether to send them, and uploads the dumps the user
 * agrees to send to presigned storage URLs. PromptAndUploadPendingDumpsAsync loads the queue and
 * returns early if it is empty or if the prompt is disabled or suppressed. Otherwise it shows
 * CrashReportWindow through the UI dispatcher and stores any "don't ask" choice in local settings.
 * If the user chose Send, it reports to Raygun and uploads each entry. The queue held by
 * CrashDumpUploadQueue is shared state, and it is re-read from the queue store after each change.
 * Exceptions are swallowed at every level, so no failure reaches the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure.Diagnostics;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using Mindscape.Raygun4Net;
using System.Collections.Generic;
using System.Net.Http;

namespace FendeVio.App.Diagnostics;

public class CrashDumpUploadService
{
    /// <summary>
    /// SuppressPrompt adds this to the current UTC time, so choosing "don't ask for a week" hides
    /// the prompt for 7 × 24 hours.
    /// </summary>
    private static readonly TimeSpan PromptSuppressionPeriod = TimeSpan.FromDays(7);
    /// <summary>
    /// One static client serves every presigned PUT, and its five-minute timeout bounds each whole
    /// upload request.
    /// </summary>
    private static readonly HttpClient _s3HttpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

    private readonly IApiClient _apiClient;
    private readonly ILocalUserSettingsService _localUserSettingsService;
    /// <summary>
    /// Optional: when it is null, ReportSignedInUserToRaygun returns without sending anything.
    /// </summary>
    private readonly RaygunClient _raygun;
    /// <summary>
    /// Optional: it is added to Raygun custom data only when it is not null or whitespace.
    /// </summary>
    private readonly string _userEmail;

    public CrashDumpUploadService(
        IApiClient apiClient,
        ILocalUserSettingsService localUserSettingsService,
        RaygunClient raygun = null,
        string userEmail = null)
    {
        _apiClient = apiClient;
        _localUserSettingsService = localUserSettingsService;
        _raygun = raygun;
        _userEmail = userEmail;
    }

    public async Task PromptAndUploadPendingDumpsAsync()
    {
        try
        {
            var entries = CrashDumpUploadQueue.LoadAndPrune();
            if (entries.Count == 0)
            {
                return;
            }

            if (IsPromptDisabled())
            {
                // User asked not to be prompted — leave the queue intact but do nothing.
                return;
            }

            // Suppression ends once the current UTC time reaches the stored time.
            if (IsPromptSuppressed())
            {
                return;
            }

            // This blocks until the dialog closes, and it returns NotThisTime when there is no WPF
            // Application.
            var choice = ShowCrashReportDialog(entries);

            if (choice == CrashReportChoice.DontAskAgain)
            {
                DisablePromptPermanently();
            }
            else if (choice == CrashReportChoice.DontAskForAWeek)
            {
                SuppressPrompt();
            }

            // Any choice other than Send discards the entries, including both "don't ask" choices,
            // whose preference was saved just above.
            if (choice != CrashReportChoice.Send)
            {
                CrashDumpUploadQueue.Discard(entries);
                return;
            }

            // The Raygun event goes out before any upload, so it is sent even when every upload
            // then fails.
            ReportSignedInUserToRaygun(entries);
            await UploadEntriesAsync(entries).ConfigureAwait(false);
        }
        catch
        {
            // Best-effort: a failure here must never affect the user's session.
        }
    }

    /// <summary>
    /// Dispatcher.Invoke runs the dialog synchronously on the UI thread, so the calling thread
    /// waits for it to close. Max throws on an empty list, which the caller's Count check rules
    /// out.
    /// </summary>
    private static CrashReportChoice ShowCrashReportDialog(List<CrashDumpQueueEntry> entries)
    {
        var app = Application.Current;
        if (app == null)
        {
            return CrashReportChoice.NotThisTime;
        }

        return app.Dispatcher.Invoke(() =>
        {
            var window = new CrashReportWindow(
                entries.Count,
                entries.Max(e => e.CrashTimeUtc),
                entries.Sum(e => e.FileSizeBytes));

            var owner = app.MainWindow;
            // The main window becomes the owner only when it is loaded. Otherwise the dialog is
            // centred on the screen.
            if (owner != null && owner.IsLoaded && owner != window)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.ShowDialog();
            return window.Choice;
        });
    }

    /// <summary>
    /// Each entry is tried on its own, and a failure or exception only raises that entry's
    /// in-memory AttemptCount. The queue is then reloaded because MarkUploaded has already
    /// rewritten it. For example, with three entries where only the second fails: entries 1 and 3
    /// are removed, the reload returns only entry 2, and its incremented count is saved.
    /// </summary>
    private async Task UploadEntriesAsync(List<CrashDumpQueueEntry> entries)
    {
        foreach (var entry in entries)
        {
            var uploaded = false;
            try
            {
                uploaded = await UploadEntryAsync(entry).ConfigureAwait(false);
            }
            catch
            {
                // Keep in queue; retry on a later launch.
            }

            if (uploaded)
            {
                MarkUploaded(entry);
            }
            else
            {
                entry.AttemptCount++;
            }
        }

        // Counts are copied onto the freshly loaded entries so that removals made by MarkUploaded
        // are kept.
        var remaining = CrashDumpUploadQueue.LoadAndPrune();
        foreach (var entry in entries)
        {
            var match = remaining.Find(e => e.CrashDumpId == entry.CrashDumpId);
            if (match != null)
            {
                match.AttemptCount = entry.AttemptCount;
            }
        }

        CrashDumpUploadQueue.Save(remaining);
    }

    /// <summary>
    /// A missing pending file returns false and so counts as a failed attempt. Exceptions from the
    /// presign call, the file read or the PUT propagate to UploadEntriesAsync. A non-success HTTP
    /// status returns false.
    /// </summary>
    private async Task<bool> UploadEntryAsync(CrashDumpQueueEntry entry)
    {
        var pendingPath = CrashDumpUploadQueue.GetPendingDumpPath(entry);
        if (!File.Exists(pendingPath))
        {
            return false;
        }

        var presign = await _apiClient.CrashDumps.GetUploadUrlAsync(new CrashDumpUploadUrlRequest
        {
            S3Key = entry.S3Key,
            FileSizeBytes = new FileInfo(pendingPath).Length
        }).ConfigureAwait(false);

        var bytes = await File.ReadAllBytesAsync(pendingPath).ConfigureAwait(false);

        using var content = new ByteArrayContent(bytes);
        // The Content-Type is taken from the presign response's RequiredContentType.
        content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(presign.RequiredContentType);

        using var response = await _s3HttpClient.PutAsync(presign.UploadUrl, content).ConfigureAwait(false);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Sends one Raygun event that lists every entry's S3 key joined by " | ". It adds a
    /// "Simulated" tag only when the environment variable is exactly "1", compared ordinally.
    /// </summary>
    private void ReportSignedInUserToRaygun(List<CrashDumpQueueEntry> entries)
    {
        if (_raygun == null || entries.Count == 0)
        {
            return;
        }

        try
        {
            var tags = new List<string> { "Crash Dump Upload" };
            var simulated = string.Equals(
                Environment.GetEnvironmentVariable("FENDEVIO_SIMULATED_CRASH"),
                "1",
                StringComparison.Ordinal);
            if (simulated)
            {
                tags.Add("Simulated");
            }

            var customData = new Dictionary<string, string>
            {
                ["CrashDumpS3Keys"] = string.Join(" | ", entries.Select(e => e.S3Key)),
                ["CrashDumpUploadState"] = "uploading after consent"
            };

            if (!string.IsNullOrWhiteSpace(_userEmail))
            {
                customData["UserEmail"] = _userEmail;
            }

            _raygun.Send(
                new DrawingNativeCrashException("Crash dump upload after sign-in"),
                tags,
                customData);
        }
        catch
        {
            // Best-effort.
        }
    }

    /// <summary>
    /// The entry is removed from the queue first, and then the dump file is renamed.
    /// Path.ChangeExtension(path, null) drops the extension, so "abc.dmp" becomes "abc.reported".
    /// Any existing .reported file is deleted first so that File.Move does not fail.
    /// </summary>
    private static void MarkUploaded(CrashDumpQueueEntry entry)
    {
        var entries = CrashDumpUploadQueue.LoadAndPrune();
        entries.RemoveAll(e => e.CrashDumpId == entry.CrashDumpId);
        CrashDumpUploadQueue.Save(entries);

        try
        {
            var pendingPath = CrashDumpUploadQueue.GetPendingDumpPath(entry);
            var reportedPath = Path.ChangeExtension(pendingPath, null) + ".reported";
            if (File.Exists(reportedPath))
            {
                File.Delete(reportedPath);
            }

            if (File.Exists(pendingPath))
            {
                File.Move(pendingPath, reportedPath);
            }
        }
        catch
        {
            // Queue already updated; stale file will be cleaned later.
        }
    }

    /// <summary>
    /// Accepts a stored bool, or text that bool.TryParse reads as true. Null, unparseable text or
    /// false all mean the prompt is enabled.
    /// </summary>
    private bool IsPromptDisabled()
    {
        var value = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.CrashDumpPromptDisabled, null);
        return value is bool b
            ? b
            : bool.TryParse(value?.ToString(), out var parsed) && parsed;
    }

    private void DisablePromptPermanently()
    {
        _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.CrashDumpPromptDisabled, true);
    }

    /// <summary>
    /// Reads the stored time as invariant-culture UTC. Empty, unparseable or already-past values
    /// mean the prompt is not suppressed.
    /// </summary>
    private bool IsPromptSuppressed()
    {
        var value = _localUserSettingsService.LoadLocalSetting(LocalSettingConstants.CrashDumpPromptSuppressedUntil, null);
        var text = value?.ToString();
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        return DateTime.TryParse(text, CultureInfo.InvariantCulture,
                   DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var until) &&
               DateTime.UtcNow < until;
    }

    /// <summary>
    /// Writes the time in the round-trip "o" format, which IsPromptSuppressed parses back with the
    /// invariant culture.
    /// </summary>
    private void SuppressPrompt()
    {
        _localUserSettingsService.SaveLocalSetting(
            LocalSettingConstants.CrashDumpPromptSuppressedUntil,
            DateTime.UtcNow.Add(PromptSuppressionPeriod).ToString("o", CultureInfo.InvariantCulture));
    }
}
