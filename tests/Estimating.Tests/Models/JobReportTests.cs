/*
 * Builds a report for a saved job and checks that it carries the job's id and matches only the
 * job's token. It then round-trips the report content through JSON and BSON.
 */
using FendeVio.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Estimating.Tests.Models;

public class JobReportTests
{
    [Fact]
    public void ReportForASavedJobMatchesItsTokenAndRoundTripsItsContent()
    {
        var model = new JobModel(new Job { Id = "65a000000000000000000001", Name = "Lobby" }) { Token = 42 };
        var captured = new JobReport
        {
            Details = new JobDetails { Name = "Lobby" },
            Totals = new JobReportTotals { JobGrandTotal = 1234.5m },
            Alerts = { new JobReportAlert { Code = "A1", Message = "first" }, new JobReportAlert { Code = "A2" } }
        };

        var report = JobReport.ForSavedJob(model, captured);

        Assert.Equal(model.Id, report.Id);
        Assert.True(report.MatchesToken(42));
        Assert.False(report.MatchesToken(43));

        JObject json = JobReportContent.ToJson(report);
        // In JSON the alerts form an object keyed by position, so "#1" is the second alert, while
        // BSON stores them as an array.
        Assert.Equal("A2", (string)json["Alerts"]!["#1"]!["Code"]!);

        var back = JobReportContent.FromJson(json);
        // Reading back restores both alerts in their original order.
        Assert.Equal(new[] { "A1", "A2" }, back.Alerts.Select(a => a.Code));
        Assert.Equal(1234.5m, back.Totals.JobGrandTotal);
        Assert.Equal("Lobby", back.Details.Name);
        Assert.True(JobReportContent.ToBson(report)["Alerts"].IsBsonArray);
    }
}
