/*
 * Holds labor rates and limits tied to a dataset, with optional overrides for each frame category
 * in RatesByFrameCategory. GetHourlyRate and GetDefaultLaborConfigurationId both look for the
 * first list entry whose category matches, and both fall back to the settings-level values when no
 * entry matches.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

public class LaborSettings : MongoModel
{
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    public string Currency { get; set; }
    public bool IsMetric { get; set; }
    public double WeightLimitPerLaborer { get; set; } = 50;
    public double MachineryRequiredAtWeight { get; set; } = 150;
    public int LaborersWhenUsingMachinery { get; set; } = 3;
    public decimal FabLaborRate { get; set; } = 40;
    public decimal InstallLaborRate { get; set; } = 40;
    public decimal GlazingLaborRate { get; set; } = 40;
    public decimal MiscLaborRate { get; set; } = 40;

    public List<FrameCategoryLaborRates> RatesByFrameCategory { get; set; } = new();

    [BsonRepresentation(BsonType.ObjectId)]
    public string DefaultLaborConfigurationId { get; set; }
    public LaborSettings DeepCopy()
    {
        // MemberwiseClone copies every scalar and string field, and only the rates list would be
        // shared, so the list is rebuilt from each entry's own DeepCopy and a null list becomes an
        // empty one.
        var shallowCopy = (LaborSettings)MemberwiseClone();

        shallowCopy.RatesByFrameCategory = RatesByFrameCategory?.Select(r => r.DeepCopy()).ToList()
                                           ?? new List<FrameCategoryLaborRates>();

        return shallowCopy;
    }

    /// <summary>
    /// Returns the matching entry's id, else the settings-level id, else null, and empty strings
    /// count as missing. A null category goes straight to the settings-level id. For example, a
    /// Storefront entry with an empty id and a settings id of "abc" returns "abc".
    /// </summary>
    public string GetDefaultLaborConfigurationId(LaborRateCategory? category)
    {
        if (category is not null)
        {
            var matchingEntry = RatesByFrameCategory?.FirstOrDefault(r => r.Category == category.Value);
            if (!string.IsNullOrEmpty(matchingEntry?.DefaultLaborConfigurationId))
            {
                return matchingEntry.DefaultLaborConfigurationId;
            }
        }

        if (!string.IsNullOrEmpty(DefaultLaborConfigurationId))
        {
            return DefaultLaborConfigurationId;
        }

        return null;
    }

    public decimal GetHourlyRate(LaborCategory category, LaborRateCategory rateCategory)
    {
        // When several entries share a category, only the first one is used.
        var frameCategoryRates = RatesByFrameCategory?.FirstOrDefault(r => r.Category == rateCategory);
        // When no entry exists for this rate category, the flat settings-level rate applies.
        if (frameCategoryRates == null)
        {
            return ScalarRate(category);
        }

        return category switch
        {
            LaborCategory.Fabrication => frameCategoryRates.FabLaborRate,
            LaborCategory.Installation => frameCategoryRates.InstallLaborRate,
            LaborCategory.Glazing => frameCategoryRates.GlazingLaborRate,
            LaborCategory.Misc => frameCategoryRates.MiscLaborRate,
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Unknown labor category")
        };
    }

    /// <summary>
    /// Any labor category outside the four listed throws ArgumentOutOfRangeException, both here and
    /// in GetHourlyRate.
    /// </summary>
    public decimal ScalarRate(LaborCategory category)
    {
        return category switch
        {
            LaborCategory.Fabrication => FabLaborRate,
            LaborCategory.Installation => InstallLaborRate,
            LaborCategory.Glazing => GlazingLaborRate,
            LaborCategory.Misc => MiscLaborRate,
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Unknown labor category")
        };
    }
}
