/*
 * Reports which framing systems were updated and which failed after a deprecation; both sequences
 * are read-only and kept as passed in.
 */
using System.Collections.Generic;

namespace FendeVio.Api.Models;

public class DeprecatePartResponse(IEnumerable<string> framingSystemsUpdated, IEnumerable<string> FramingSystemsUpdateFailures)
{
    public IEnumerable<string> FramingSystemsUpdated { get; } = framingSystemsUpdated;
    public IEnumerable<string> FramingSystemsUpdateFailures { get; } = FramingSystemsUpdateFailures;
}
