/*
 * Abstract root of every stored elevation command. Its BSON discriminator attributes let one
 * collection hold the listed subclasses and bring each document back as its concrete type. The
 * protected constructor assigns a new ObjectId string, and subclass constructors then set
 * CommandName. Equality and hashing use only Id and CommandName, so two instances with the same id
 * and name are equal whatever their other fields hold, unless a subclass overrides this.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace FendeVio.Models.Commands
{
    /// <summary>
    /// The subclasses listed here are registered with the driver when this class map is built, so
    /// their documents deserialize to the right type.
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(BulkheadCommand))]
    [BsonKnownTypes(typeof(ExcludeCommand))]
    [BsonKnownTypes(typeof(FixedWidthCommand))]
    [BsonKnownTypes(typeof(HorizontalCommand))]
    [BsonKnownTypes(typeof(GlassCommand))]
    [BsonKnownTypes(typeof(MergeCommand))]
    [BsonKnownTypes(typeof(PanelHeightCommand))]
    [BsonKnownTypes(typeof(SpliceCommand))]
    [BsonKnownTypes(typeof(StopAdapterCommand))]
    [BsonKnownTypes(typeof(UpdateAssemblyCommand))]
    [BsonKnownTypes(typeof(EntranceCommand))]
    [BsonKnownTypes(typeof(NewRakeCommand))]
    [BsonKnownTypes(typeof(OperableWindowCommand))]
    public abstract class ElevationCommand : MongoModel, IEquatable<ElevationCommand>
    {
        protected ElevationCommand()
        {
            Id = ObjectId.GenerateNewId().ToString();
        }
        
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        /// <summary>
        /// The setter is protected, so only subclasses assign the name; Required marks it for
        /// data-annotation validation.
        /// </summary>
        [Required]
        public string CommandName { get; protected set; }
        
        /// <summary>
        /// Kept only in memory: it is not stored, and System.Text.Json skips it, because this file
        /// uses that library's JsonIgnore rather than the Newtonsoft one.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool IsNotInDrawing { get; set; }

        public bool Equals(ElevationCommand other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Id is read without a null check and relies on the constructor having set it.
            return Id.Equals(other.Id) && string.Equals(CommandName, other.CommandName);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so commands of two different subclasses are
            // never equal, even with the same Id and name.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ElevationCommand) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing in a
            // checked build; a null CommandName contributes 0.
            unchecked
            {
                return (Id.GetHashCode() * 397) ^ (CommandName != null ? CommandName.GetHashCode() : 0);
            }
        }
    }
}
