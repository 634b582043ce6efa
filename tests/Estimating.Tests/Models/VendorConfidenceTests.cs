/*
 * Scores a vendor record whose eleven criteria are all 10 and a month old, with B1 zeroed and C1
 * assessed 13 months back. It checks the override, staleness, composite, label and confidence that
 * result.
 */
using FendeVio.Models;
using Xunit;

namespace Estimating.Tests.Models;

public class VendorConfidenceTests
{
    private static readonly DateTime Now = new(2026, 6, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void NoListPricingZeroesPricingAndStaleScoresLowerConfidence()
    {
        var record = new VendorConfidenceRecord();
        foreach (var id in new[] { "A1", "A2", "A3", "B1", "B2", "C1", "C2", "C3", "C4", "C5", "C6" })
            record.Scores[id] = new CriterionScore { Value = 10, AssessedOn = Now.AddMonths(-1) };
        // B1 at 0 also zeroes B2, whose stored 10 is kept alongside an override reason.
        record.Scores["B1"].Value = 0;
        // Thirteen months old makes C1 stale, unlike the one-month-old scores.
        record.Scores["C1"].AssessedOn = Now.AddMonths(-13);

        var result = VendorConfidenceCalculator.Evaluate(record, Now);

        var b2 = result.Criteria.Single(c => c.Id == "B2");
        Assert.Equal((10d, 0d), (b2.StoredValue!.Value, b2.Value!.Value));
        Assert.NotNull(b2.OverrideReason);
        Assert.True(result.Criteria.Single(c => c.Id == "C1").IsStale);
        // Relationship 10 (0.3), Pricing 0 (0.2), Completeness 10 (0.5).
        Assert.Equal(8, result.Composite!.Value, 9);
        Assert.Equal(VendorConfidenceCalculator.LabelFor(8), result.Label);
        // One stale criterion among the six C criteria, at weight 0.5, takes 0.5 / 6 off a full
        // confidence of 1.
        Assert.Equal(1 - 0.5 / 6, result.Confidence, 9);
        Assert.False(result.IsProvisional);
        // A record with no scores is labelled "Not assessed".
        Assert.Equal("Not assessed", VendorConfidenceCalculator.Evaluate(new VendorConfidenceRecord(), Now).Label);
    }
}
