/*
 * Applies a stop adapter option to a grid cell given by row, column and optional door-leaf lite.
 * Flags extend it to the row, the elevation or the glass type. OptionId and AssemblyType read
 * through Option, so both throw while Option is null, as after the parameterless constructor until
 * Option is assigned.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using System.Xml.Serialization;

namespace FendeVio.Models.Commands
{
    public class StopAdapterCommand : ElevationCommand
    {
        public const string CommandName = "StopAdapterCommand";

        public StopAdapterCommand()
        {
            base.CommandName = CommandName;
        }

        public StopAdapterCommand(int rowIndex, int columnIndex, int? doorLeafLiteIndex, StopAdapterOption option)
        {
            this.RowIndex = rowIndex;
            this.ColumnIndex = columnIndex;
            this.DoorLeafLiteIndex = doorLeafLiteIndex;
            this.Option = option;
            base.CommandName = CommandName;
        }

        public StopAdapterOption Option { get; set; }

        public string OptionId => Option.Id;

        public StopAdapterType AssemblyType => Option.StopAdapterType;

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public bool IsAddToElevation { get; set; }
        public bool IsAddToRow { get; set; }
        public bool IsAddToGlassType { get; set; }
        public int? DoorLeafLiteIndex { get; set; }


        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the clone shares the same Option
        /// instance and Id with the original.
        /// </summary>
        public StopAdapterCommand DeepCopy()
        {
            var clone = (StopAdapterCommand)this.MemberwiseClone();

            return clone;
        }
    }
}
