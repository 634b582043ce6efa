using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models.Assemblies
{
    [BsonIgnoreExtraElements]
    public class JoineryOption
    {
        /// <summary>
        /// Joinery category.
        /// </summary>
        public JoineryOptionType Type { get; set; }

        /// <summary>
        /// Display string when Type == Custom.
        /// </summary>
        [BsonIgnoreIfDefault]
        public string CustomName { get; set; }

        /// <summary>
        /// Display name derived from Type.
        /// "Screw Spline" for ScrewSpline, CustomName for Custom, "None" for None.
        /// </summary>
        [BsonIgnore]
        public string Name
        {
            // Computed and never stored. Any type other than None or ScrewSpline shows CustomName,
            // or an empty string when CustomName is null.
            get
            {
                switch (Type)
                {
                    case JoineryOptionType.None:
                        return "None";
                    case JoineryOptionType.ScrewSpline:
                        return "Screw Spline";
                    default:
                        return CustomName ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// The parts that make up this joinery option.
        /// </summary>
        public List<JointPart> Parts { get; set; } = new List<JointPart>();

        /// <summary>
        /// Tool/fab defaults for this option.
        /// </summary>
        public JoineryFabDefaults FabDefaults { get; set; }

        /// <summary>
        /// Parts are copied one by one, so editing the copy's parts leaves the source unchanged.
        /// </summary>
        public JoineryOption DeepCopy()
        {
            return new JoineryOption
            {
                Type       = Type,
                CustomName = CustomName,
                Parts      = Parts.Select(p => p.DeepCopy()).ToList(),
                FabDefaults = FabDefaults,
            };
        }
    }
}
