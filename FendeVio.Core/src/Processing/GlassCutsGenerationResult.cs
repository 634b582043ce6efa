/*
 * Result of generating one elevation's glass cuts. Exception defaults to null.
 */
using JetBrains.Annotations;
using Prism.Events;
using System;

namespace FendeVio.Core.Processing
{
  public record GlassCutsGenerationResult(string ElevationId, [CanBeNull] Exception Exception = null);
}
