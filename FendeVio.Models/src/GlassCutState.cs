using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models {
    /// <summary>
    /// Values follow declaration order, and Unmodified is the unset default.
    /// </summary>
    public enum GlassCutState {
        Unmodified,
        Modified,
        Added,
        Excluded,
        // Members the v16 engine (FendeVio.Core) uses.
        Preserved,
    }
}
