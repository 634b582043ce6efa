/*
 * A joinery choice for an assembly, made of its type, an optional custom name, joint parts and
 * fabrication defaults, with a deep copy.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies;

[BsonIgnoreExtraElements]
public class JoineryOption
{
    public JoineryOption()
    {
        this.Parts = new List<JointPart>();
    }

    public JoineryOptionType Type { get; set; }

    [BsonIgnoreIfDefault]
    public string CustomName { get; set; }       // ← only for Custom

    /// <summary>
    /// Computed and not stored. Custom and any unlisted type show CustomName, or an empty string
    /// when it is null.
    /// </summary>
    [BsonIgnore]
    public string Name => Type switch
    {
        JoineryOptionType.None        => "None",
        JoineryOptionType.ScrewSpline => "Screw Spline",
        JoineryOptionType.Custom      => CustomName ?? string.Empty,
        _                             => CustomName ?? string.Empty,
    };

    public List<JointPart>? Parts { get; set; }
    public JoineryFabDefaults? FabDefaults { get; set; }

    /// <summary>
    /// Each joint part is copied through its own DeepCopy, and a null FabDefaults stays null.
    /// </summary>
    public JoineryOption DeepCopy()
    {
        return new JoineryOption()
        {
            Type       = Type,
            CustomName = CustomName,
            Parts      = Parts.Select(p => p.DeepCopy()).ToList(),
            FabDefaults = FabDefaults?.Copy(),
        };
    }
}
