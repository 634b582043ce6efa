/*
 * Holds the fields shared by horizontal commands: the assembly and group they refer to as ObjectId
 * strings, the panels they cover, and continuity flags for the left and right jambs.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Commands
{
    public class HorizontalCommandBase : ElevationCommand, ICloneable
    {
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string AssemblyId { get; set; }
        public IEnumerable<int> Panels { get; set; }
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string HorizontalGroupId { get; set; }
        public bool IsContinuous { get; set; }
        public bool? ContinuousHorizontalInterruptsLeftJamb { get; set; }
        public bool? ContinuousHorizontalInterruptsRightJamb { get; set; }

        public HorizontalCommandBase()
        {
            // The base sets "HorizontalCommand" itself; subclass constructors run afterwards and
            // can overwrite it, as SpacedHorizontalCommand does.
            this.CommandName = "HorizontalCommand";
        }

        /// <summary>
        /// A null Panels collection means all panels.
        /// </summary>
        public bool AddToAllPanels => Panels == null;

        /// <summary>
        /// MemberwiseClone copies field values only, so the clone shares Panels and the same Id
        /// with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
