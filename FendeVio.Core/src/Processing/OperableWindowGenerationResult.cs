/*
 * Result of generating one elevation's operable windows. Exception defaults to null.
 */
using JetBrains.Annotations;
using System;

namespace FendeVio.Core.Processing
{
  public record OperableWindowGenerationResult(string ElevationId, [CanBeNull] Exception Exception = null);
}
