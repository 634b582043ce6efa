/*
 * Describes merging cells from one panel and horizontal to another, plus heights and flags kept
 * only in memory. Its own equality ignores Id and CommandName and compares just the four panel and
 * horizontal indices. As a result, two merges over the same range are equal even when they are
 * stored under different ids. The hash uses the same four values, so it stays consistent with that
 * equality.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models.Commands
{
    public class MergeCommand : ElevationCommand, IEquatable<MergeCommand>, ICloneable
    {
        public const string CommandName = "MergeCommand";

        public int FromPanel { get; set; }
        public int ToPanel { get; set; }
        public int FromHorizontal { get; set; }
        public int ToHorizontal { get; set; }

        /// <summary>
        /// These four properties are left out of both the stored document and Newtonsoft JSON, so a
        /// loaded instance always has 0 heights, IsTopMerge false and IsValid true.
        /// </summary>
        [BsonIgnore] [JsonIgnore] public double FromHeight { get; set; }
        [BsonIgnore] [JsonIgnore] public double ToHeight { get; set; }
        [BsonIgnore] [JsonIgnore] public bool IsTopMerge { get; set; } = false;
        [BsonIgnore] [JsonIgnore] public bool IsValid { get; set; } = true;

        public MergeCommand()
        {
            base.CommandName = CommandName;
        }

        /// <summary>
        /// The shallow copy keeps the same Id and indices, so the clone equals the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public bool Equals(MergeCommand other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return FromPanel == other.FromPanel && ToPanel == other.ToPanel && FromHorizontal.Equals(other.FromHorizontal) && ToHorizontal.Equals(other.ToHorizontal);
        }

        /// <summary>
        /// This override replaces the base one, so comparisons through object also use index
        /// equality rather than Id; the runtime types must still match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MergeCommand) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: FromPanel 1, ToPanel 2, FromHorizontal 0, ToHorizontal 1. The hash
                // starts at 1, then 397 ^ 2 = 399, then 158403 ^ 0 = 158403, then 62885991 ^ 1 =
                // 62885990.
                var hashCode = FromPanel;
                hashCode = (hashCode * 397) ^ ToPanel;
                hashCode = (hashCode * 397) ^ FromHorizontal.GetHashCode();
                hashCode = (hashCode * 397) ^ ToHorizontal.GetHashCode();
                return hashCode;
            }
        }
    }
}
