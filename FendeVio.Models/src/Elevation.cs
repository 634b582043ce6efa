/*
 * Defines an elevation record stored in MongoDB, with its size, panel settings, commands, center
 * lines, annotations, labor rules and proposal image data. The constructor makes settings and
 * collections non-null. Equality and hashing rest only on Id. Copies are made by a BSON round
 * trip, so only stored members survive, apart from the dirty flag, which is carried over by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using FendeVio.Models.Commands;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class Elevation : MongoModel, IEquatable<Elevation>, ISupportInitialize
    {
        public Elevation()
        {
            // Quantity starts at 1 instead of the int default of 0, and the collections and
            // settings start non-null so callers can add to them without null checks.
            Quantity = 1;
            Settings = new ElevationSettings();
            Commands = new List<ElevationCommand>();
            CaulkJoints = new QuartetValue<double?>();
            CenterLines = new List<CenterLine>();
            Annotations = new List<Annotation>();
        }

        #region Properties
        [BsonRepresentation(BsonType.ObjectId)] 
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string OriginalId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string FrameId { get; set; }

        [BsonRepresentation(BsonType.ObjectId), Obsolete("This was meant to be on the FramingSystem class")]
        public string OriginalFrameId { get; set; }

        [MaxLength(250)]
        public string Name { get; set; }

        public string FinishId { get; set; }

        public int Quantity { get; set; }

        public int NumberOfPanels { get; set; }
        public bool MakeUnmodifiedPanelsEqual { get; set; }
        public double OriginalWidth { get; set; }

        public double OriginalHeight { get; set; }

        public QuartetValue<double?> CaulkJoints { get; set; }

        public List<ElevationCommand> Commands { get; set; }

        public List<CenterLine> CenterLines { get; set; }

        public ElevationLaborRules Labor { get; set; }

        public ElevationSettings Settings { get; set; }

        public List<Annotation> Annotations { get; set; }

        [BsonIgnore]
        public bool IsPunchOpening =>
            ElevationType is ElevationTypesEnum.PunchedOpening or ElevationTypesEnum.PunchedOpeningWithTransom;

        public ElevationTypesEnum ElevationType { get; set; }
        
        public decimal GlassPricePerSquareFoot { get; set; }
        
        public string Code { get; set; }

        [BsonIgnoreIfDefault]
        public string ReferenceUri { get; set; }
        #endregion

        #region State

        /// <summary>
        /// Ignored by both JSON and BSON serialization, so any round trip loses it; DeepCopy
        /// restores it by hand.
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public bool IsDirty { get; set; }

        public bool HasErrors { get; set; }

        #endregion

        #region Equality Stuff

        public bool Equals(Elevation other)
        {
            if (other == null)
            {
                return false;
            }

            // With a null Id this returns false even when other is the same instance;
            // Equals(object) answers true for that case first through its reference check.
            if (Id == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type never equals a
            // plain Elevation with the same Id.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Elevation)obj);
        }

        public override int GetHashCode()
        {
            // Every elevation with a null Id hashes to 1, so they all share one bucket in hashed
            // collections.
            if (Id == null)
            {
                return 1;
            }

            return Id.GetHashCode();
        }

        #endregion

        public Elevation DeepCopy()
        {
            // Serializes to BSON and reads it back as the runtime type, giving a copy that shares
            // no mutable references with this one; BsonIgnore members are not carried over.
            var copy = (Elevation)BsonSerializer.Deserialize(this.ToBson(GetType()), GetType());
            copy.IsDirty = IsDirty;
            return copy;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
        
        public static string GetMarkAndDescription(Elevation elevation)
        {
            // Yields the Code, then the Name in parentheses only when the Name is non-empty and
            // differs from the Code; Code "E1" with Name "Storefront" gives "E1 (Storefront)", and
            // Name "E1" gives just "E1".
            return $"{elevation.Code}{((!string.IsNullOrEmpty(elevation.Name) && elevation.Name != elevation.Code)?$" ({elevation.Name})":string.Empty)}";
        }

        public byte[] ProposalImageBytes { get; set; }
        public string ProposalImageFingerprint { get; set; }

        public string ProposalFramingSystemFingerprint { get; set; }
    }
}
