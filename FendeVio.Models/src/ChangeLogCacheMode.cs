/*
 * Whether a change log cache keeps only recent entries or everything.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models {
    public enum ChangeLogCacheMode {
        Recent,
        Everything
    }
}
