/*
 * Scores a vendor's assessment record against the rubric in two passes. The first pass builds one
 * criterion result per rubric criterion, marking stale scores and forcing every Pricing criterion
 * to 0 when criterion B1 is stored as 0. The second pass averages valued criteria by weight within
 * each weighted active category. It then averages the category values into the composite and
 * measures confidence as the share of active weight held by current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models;

/// <summary>
/// Pure evaluation of a vendor's assessment record — same inputs, same
/// outputs, no database and no clock beyond the explicit argument.
/// </summary>
public static class VendorConfidenceCalculator
{
    /// <summary>"No list pricing" is the record's dependency root.</summary>
    public static bool HasNoListPricing(VendorConfidenceRecord record) =>
        record.Scores.TryGetValue("B1", out var score)
        && score.Value == 0;

    public static string LabelFor(double? composite) => VendorConfidenceGrades.LabelFor(composite);

    /// <summary>
    /// A score is stale once more than 12 months separate it from
    /// <paramref name="asOfUtc"/>. Scores with no dated stamp are always stale.
    /// </summary>
    public static bool IsStale(CriterionScore score, DateTime asOfUtc) =>
        score.AssessedOn is not { } assessedOn || assessedOn < asOfUtc.AddMonths(-12);

    /// <summary>
    /// Example: with two categories each weighted 0.5, one averaging 8 and the other with no valued
    /// criteria, the composite is 0.5×8/0.5 = 8, because an empty category drops out of both the
    /// sum and the weight.
    /// </summary>
    public static VendorConfidenceResult Evaluate(VendorConfidenceRecord record, DateTime asOfUtc)
    {
        var noListPricing = HasNoListPricing(record);
        var result = new VendorConfidenceResult();
        // stored as non-stale AND with a usable value — everything the weighted
        // average may count.
        var currentField = new Dictionary<string, bool>();

        foreach (var definition in VendorConfidenceRubric.Criteria)
        {
            // This is an exact-case lookup; a missing score leaves StoredValue and Value null and
            // IsStale false.
            record.Scores.TryGetValue(definition.Id, out var score);
            var criterion = new CriterionResult
            {
                Id = definition.Id,
                StoredValue = score?.Value,
                Value = score?.Value,
                IsStale = score is not null && IsStale(score, asOfUtc)
            };
            if (noListPricing && definition.Category == VendorConfidenceCategory.Pricing)
            {
                criterion.Value = 0;
                criterion.OverrideReason = "The vendor provides no list pricing, so every Pricing criterion scores 0.";
            }
            var overridden = criterion.OverrideReason is not null;
            // A stale value still enters the averages below but not the confidence; an overridden
            // 0 counts as current even when nothing was stored.
            currentField[definition.Id] = criterion.Value.HasValue && (overridden || !criterion.IsStale);
            result.Criteria.Add(criterion);
        }

        double weightedSum = 0, liveWeight = 0;
        double fieldActive = 0, fieldCurrent = 0;
        foreach (var category in VendorConfidenceRubric.ActiveCategories())
        {
            if (!VendorConfidenceWeights.CategoryWeights.TryGetValue(category, out var categoryWeight))
            {
                continue;
            }
            var definitions = VendorConfidenceRubric.InCategory(category).ToList();
            if (definitions.Count == 0)
            {
                continue;
            }
            double categorySum = 0, categoryLive = 0;
            foreach (var definition in definitions)
            {
                var criterionWeight = definition.Weight;
                var criterion = result.Criteria.First(c => c.Id == definition.Id);
                // Every active criterion adds to this denominator whether valued or not, so
                // unscored criteria lower confidence without affecting the composite.
                fieldActive += categoryWeight * criterionWeight;
                if (criterion.Value is { } value)
                {
                    categorySum += criterionWeight * value;
                    categoryLive += criterionWeight;
                    if (currentField[definition.Id])
                    {
                        fieldCurrent += categoryWeight * criterionWeight;
                    }
                }
            }
            var categoryResult = new CategoryResult
            {
                Category = category,
                Name = VendorConfidenceRubric.CategoryName(category),
                Weight = categoryWeight,
                Value = categoryLive > 0 ? categorySum / categoryLive : null
            };
            result.Categories.Add(categoryResult);
            if (categoryResult.Value is { } categoryValue)
            {
                weightedSum += categoryWeight * categoryValue;
                liveWeight += categoryWeight;
            }
        }

        result.Composite = liveWeight > 0 ? weightedSum / liveWeight : null;
        result.Label = LabelFor(result.Composite);
        // Example: current values covering 0.6 of 0.8 active weight give a confidence of 0.75,
        // which is not provisional; with no active weight, confidence is 0 and the result is
        // provisional.
        result.Confidence = fieldActive > 0 ? fieldCurrent / fieldActive : 0;
        result.IsProvisional = result.Confidence < 0.7;
        return result;
    }
}
