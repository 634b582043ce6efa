/*
 * Defines the event raised with a job's generated elevation metadata, together with the
 * per-elevation result record it carries. The argument constructor throws ArgumentNullException
 * for a null result list before it checks the job. A result's Succeeded comes from a stated flag
 * when one was given, and otherwise from the result's contents.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
  public class ElevationsMetadataGeneratedEvent : PubSubEvent<ElevationsMetadataGeneratedEventArgs> { }
  public class ElevationsMetadataGeneratedEventArgs
  {
    public Job Job { get; }
    public IEnumerable<ElevationMetadataGenerationResult> UpdatedMetadataList { get; }
    public ElevationsMetadataGeneratedEventArgs(Job job, IEnumerable<ElevationMetadataGenerationResult> elevationMetadataGenerationResults)
    {
      if (elevationMetadataGenerationResults == null)
        throw new ArgumentNullException(nameof(elevationMetadataGenerationResults));
      Job = job ?? throw new ArgumentNullException(nameof(job));
      UpdatedMetadataList = elevationMetadataGenerationResults;
    }
  }

  public record ElevationMetadataGenerationResult(string ElevationId, ElevationMetadata Metadata, Exception Exception)
  {
    /// <summary>A result whose success is stated by its maker (the server's processed overlay).</summary>
    public ElevationMetadataGenerationResult(string elevationId, ElevationMetadata metadata, Exception exception, bool succeeded)
      : this(elevationId, metadata, exception)
    {
      _succeeded = succeeded;
    }

    /// <summary>
    /// Null after the positional three-argument constructor, so Succeeded falls back to its check.
    /// A with-expression copies this field, so a copied result keeps a stated flag even if Metadata
    /// or Exception change.
    /// </summary>
    private readonly bool? _succeeded;

    /// <summary>Metadata was generated: as stated, or else when there is metadata and no exception.</summary>
    public bool Succeeded => _succeeded ?? (Exception == null && Metadata != null);
  }
}
