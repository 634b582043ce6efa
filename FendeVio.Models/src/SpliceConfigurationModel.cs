/*
 * Holds five splice gap and offset values, all zero on construction, with a field-by-field copy.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// Extra stored elements are ignored on load instead of failing deserialization.
/// </summary>
[BsonIgnoreExtraElements]
public class SpliceConfigurationModel
{
    public SpliceConfigurationModel()
    {
        PressurePlateGap = FaceCoverGap = BackMemberGap = PressurePlateOffset = FaceCoverOffset = 0.0;
    }

    public double BackMemberGap { get; set; }

    public double PressurePlateGap { get; set; }

    public double PressurePlateOffset { get; set; }

    public double FaceCoverGap { get; set; }

    public double FaceCoverOffset { get; set; }

    /// <summary>
    /// Any new property must be added here too, or copies will drop it.
    /// </summary>
    public SpliceConfigurationModel DeepCopy()
    {
        return new SpliceConfigurationModel
        {
            BackMemberGap = BackMemberGap,
            PressurePlateGap = PressurePlateGap,
            PressurePlateOffset = PressurePlateOffset,
            FaceCoverGap = FaceCoverGap,
            FaceCoverOffset = FaceCoverOffset
        };
    }
}
