using Newtonsoft.Json.Linq;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

/// <summary>
/// Sends a job report for the job saved at <see cref="JobToken"/>: either the whole
/// <see cref="Report"/>, or a <see cref="Patch"/> (JsonDiffPatch delta of the report content)
/// against the stored report accepted at <see cref="BaseSourceToken"/>.
/// </summary>
public class JobReportPatchRequest
{
    public int JobToken { get; set; }

    public int? BaseSourceToken { get; set; }

    public JToken Patch { get; set; }

    public JobReport Report { get; set; }
}

public class JobReportPatchResponse
{
    public JobReportPatchOutcome Outcome { get; set; }
}

public enum JobReportPatchOutcome
{
    /// <summary>The report (or the patched report) is stored.</summary>
    Stored,
    /// <summary>Report saving is turned off on the server.</summary>
    Disabled,
    /// <summary>The patch does not apply to the stored report; send the whole report.</summary>
    Unappliable,
}

/// <summary>
/// The stored report of a job.
/// </summary>
public class JobReportRead
{
    public JobReport Report { get; set; }
}
