/*
 * Assigns a glass record, by ObjectId string, to a grid cell given by row and column, or to a
 * door-leaf lite. Two flags extend the assignment to the whole row or the whole elevation.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;


namespace FendeVio.Models.Commands
{
    public class GlassCommand : ElevationCommand
    {
        public const string CommandName = "GlassCommand";

        public GlassCommand()
        {
            base.CommandName = CommandName;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets the inherited Version to 1. A null
        /// doorLeafLiteIndex leaves DoorLeafLiteIndex at its default of null, so in that case the
        /// check changes nothing.
        /// </summary>
        public GlassCommand(int rowIndex, int columnIndex, string glassId, bool isAddToElevation, bool isAddToRow, int? doorLeafLiteIndex = null)
        {
            this.RowIndex = rowIndex; 
            this.ColumnIndex = columnIndex;
            this.GlassId = glassId;
            this.IsAddToElevation = isAddToElevation;
            this.IsAddToRow = isAddToRow;
            base.CommandName = CommandName;
            if (doorLeafLiteIndex != null)
                this.DoorLeafLiteIndex = doorLeafLiteIndex;
            this.Version = 1;
        }

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string GlassId { get; set; }
        public bool IsAddToElevation { get; set; }
        public bool IsAddToRow { get; set; }
        public int? DoorLeafLiteIndex { get; set; }
    }
}
