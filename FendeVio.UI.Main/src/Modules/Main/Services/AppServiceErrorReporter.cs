/*
 * Turns the open job, the selected elevation and processing-pipeline results into entries on the
 * error list service, and hands exceptions to an error logger. The two scope setters publish job
 * and elevation fields into an optional error context under private key objects, and swallow any
 * failure while doing so. RefreshJobAlerts rescans the job's framing systems. It clears the
 * FRAME-09, FRAME-10 and FRAME-11 job errors and then re-adds the ones that still apply.
 * ReportPipelineResults adds one elevation error per failed stage result, but only the first
 * exception reaches the logger, which is resolved from the container on first use and then cached.
 */
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.Common;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Translates job / elevation / catalog state into errors on <see cref="IErrorListService"/> and
/// forwards underlying exceptions to <see cref="IErrorLogger"/> for crash-log visibility.
/// </summary>
internal sealed class AppServiceErrorReporter
{
    private readonly IErrorListService _errorListService;
    private readonly IResolver _kernel;
    /// <summary>
    /// May be null; both scope setters then return at once and publish nothing.
    /// </summary>
    private readonly IErrorContext? _errorContext;

    /// <summary>Key under which this service publishes job context to the <see cref="IErrorContext"/>.</summary>
    private readonly object _jobScopeKey = new();

    /// <summary>Key under which this service publishes the elevation context to the <see cref="IErrorContext"/>.</summary>
    private readonly object _elevationScopeKey = new();

    /// <summary>
    /// Filled by EnsureErrorLogger on first need rather than in the constructor, so the container
    /// is only asked for a logger once an exception actually has to be reported.
    /// </summary>
    private IErrorLogger? _errorLogger;

    public AppServiceErrorReporter(IErrorListService errorListService, IResolver kernel, IErrorContext? errorContext)
    {
        _errorListService = errorListService;
        _kernel = kernel;
        _errorContext = errorContext;
    }

    /// <summary>Publishes the active <see cref="Job"/> as an error-context scope carrying
    /// <c>Job.Id</c> / <c>Job.Name</c>. Pass <c>null</c> to clear.</summary>
    public void SetJobScope(Job? job)
    {
        if (_errorContext is null)
        {
            return;
        }

        try
        {
            if (job is null)
            {
                _errorContext.ClearScope(_jobScopeKey);
            }
            else
            {
                // A null name or id is stored as an empty string, so the scope always carries both
                // keys.
                _errorContext.SetScope(_jobScopeKey, "Job", new Dictionary<string, object?>
                {
                    ["Job.Name"] = job.Name ?? string.Empty,
                    ["Job.Id"] = job.Id ?? string.Empty,
                });
            }
        }
        catch
        {
            // Scope propagation must never break job open/close.
        }
    }

    /// <summary>Publishes the selected elevation as an error-context scope carrying
    /// <c>Elevation.Id</c> / <c>Elevation.Name</c> / <c>Elevation.NumberOfPanels</c>.
    /// Pass <c>null</c> to clear.</summary>
    public void SetElevationScope(ElevationWrapper? elevation)
    {
        if (_errorContext is null)
        {
            return;
        }

        try
        {
            if (elevation is null)
            {
                _errorContext.ClearScope(_elevationScopeKey);
            }
            else
            {
                _errorContext.SetScope(_elevationScopeKey, "Elevation", new Dictionary<string, object?>
                {
                    ["Elevation.Name"] = elevation.Name ?? string.Empty,
                    ["Elevation.Id"] = elevation.Id ?? string.Empty,
                    ["Elevation.NumberOfPanels"] = elevation.NumberOfPanels,
                });
            }
        }
        catch
        {
            // Scope propagation must never break selection.
        }
    }

    /// <summary>Forwards an in-process exception to the error logger.</summary>
    public void ReportException(Exception ex)
        => EnsureErrorLogger().Catch2(ex);

    /// <summary>
    /// Runs the member-type check and then the duplicate-description check; each clears its own
    /// codes first, so calling this again after edits drops alerts that no longer apply.
    /// </summary>
    public void RefreshJobAlerts(Job job)
    {
        CheckAssemblyMembersForJobAlerts(job.FramingSystems);
        WarnIfFramingSystemDescriptionsNotUnique(job.FramingSystems, job.Elevations);
    }

    /// <summary>
    /// Stages are scanned in a fixed order: metadata (DRAWING_GENERATION_FAILED), part list
    /// (CUT-LIST), then glass cuts (GLASS-CUTS), and a null array just skips its stage. For
    /// example, if elevation A fails metadata and elevation B fails the part list, both get error
    /// entries but only A's exception is logged.
    /// </summary>
    public void ReportPipelineResults(
        ElevationMetadataGenerationResult[]? metadataGenerationResults,
        PartListGenerationResult[]? partListGenerationResults,
        GlassCutsGenerationResult[]? glassCutsGenerationResults)
    {
        // Only forward the first stage failure through the crash logger. The error-list entries are still
        // emitted for every elevation below.
        bool stackTraceForwarded = false;

        if (metadataGenerationResults is not null)
        {
            foreach (var result in metadataGenerationResults)
            {
                if (result.Exception is not null)
                {
                    _errorListService.AddElevationError(result.ElevationId, "DRAWING_GENERATION_FAILED", ErrorSeverity.Error);
                    if (!stackTraceForwarded)
                    {
                        EnsureErrorLogger().Catch2(result.Exception);
                        stackTraceForwarded = true;
                    }
                }
            }
        }

        if (partListGenerationResults is not null)
        {
            foreach (var result in partListGenerationResults)
            {
                if (result.Exception is not null)
                {
                    _errorListService.AddElevationError(result.ElevationId, "CUT-LIST", ErrorSeverity.Error);
                    if (!stackTraceForwarded)
                    {
                        EnsureErrorLogger().Catch2(result.Exception);
                        stackTraceForwarded = true;
                    }
                }
            }
        }

        if (glassCutsGenerationResults is not null)
        {
            foreach (var result in glassCutsGenerationResults)
            {
                if (result.Exception is not null)
                {
                    _errorListService.AddElevationError(result.ElevationId, "GLASS-CUTS", ErrorSeverity.Error);
                    if (!stackTraceForwarded)
                    {
                        EnsureErrorLogger().Catch2(result.Exception);
                        stackTraceForwarded = true;
                    }
                }
            }
        }
    }

    private void CheckAssemblyMembersForJobAlerts(List<FramingSystem> framingSystems)
    {
        _errorListService.ClearJobError("FRAME-09");
        _errorListService.ClearJobError("FRAME-10");

        // A framing system without face covers raises FRAME-09 for each of its assembly parts
        // whose member is FC, and one without pressure plates raises FRAME-10 for each P part; the
        // code is ensured once per offending part, with the system's description as its detail.
        foreach (var framingSystem in framingSystems)
        {
            foreach (var assembly in framingSystem.Assemblies)
            {
                foreach (var assemblyPart in assembly.AssemblyParts)
                {
                    if (framingSystem.HasFaceCovers == false && assemblyPart.Member == MemberType.FC)
                    {
                        _errorListService.EnsureJobError("FRAME-09", ErrorSeverity.Error, framingSystem.Description);
                    }

                    if (framingSystem.HasPressurePlates == false && assemblyPart.Member == MemberType.P)
                    {
                        _errorListService.EnsureJobError("FRAME-10", ErrorSeverity.Error, framingSystem.Description);
                    }
                }
            }
        }
    }

    private void WarnIfFramingSystemDescriptionsNotUnique(List<FramingSystem> framingSystems, List<Elevation> elevations)
    {
        _errorListService.ClearJobError("FRAME-11");

        // Holds the systems referenced by at least one elevation; a system used by three
        // elevations is added three times, and systems no elevation uses are never checked.
        var framingSystemsThatAreInJob = new List<FramingSystem>();

        foreach (var framingSystem in framingSystems)
        {
            foreach (var elevation in elevations)
            {
                if (framingSystem.Id == elevation.FrameId)
                {
                    framingSystemsThatAreInJob.Add(framingSystem);
                }
            }
        }

        foreach (var fs in framingSystemsThatAreInJob)
        {
            // The Id test keeps repeated copies of one system from matching each other. Example:
            // systems with Ids 1 and 2, both described "Storefront", each find the other, so
            // FRAME-11 is ensured with "Storefront" at least once for each of them.
            if (framingSystemsThatAreInJob.FindAll(_fs => _fs.Description == fs.Description && _fs.Id != fs.Id).Count() > 0)
            {
                _errorListService.EnsureJobError("FRAME-11", ErrorSeverity.Warning, fs.Description);
            }
        }
    }

    /// <summary>
    /// Returns the cached logger or resolves it; with IfUnresolved.Throw a missing registration
    /// throws here, out of ReportException or ReportPipelineResults, instead of being skipped.
    /// </summary>
    private IErrorLogger EnsureErrorLogger()
    {
        if (_errorLogger is not null) return _errorLogger;

        _errorLogger = _kernel.Resolve<IErrorLogger>(IfUnresolved.Throw);
        return _errorLogger;
    }
}
