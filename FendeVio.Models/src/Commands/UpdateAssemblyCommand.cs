/*
 * Records an assembly change at a located member: the assembly's ObjectId string and type, a
 * parent command id, X and Y, a meta column number and an optional horizontal index.
 */
using FendeVio.Models.Assemblies;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Commands
{
    public class UpdateAssemblyCommand : ElevationCommand
    {
        public const string CommandName = "UpdateAssemblyCommand";

        public UpdateAssemblyCommand()
        {
            base.CommandName = CommandName;
        }

        /// <summary>
        /// AssemblyId is stored as a BSON ObjectId, while ParentCommandId stays a plain string.
        /// </summary>
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string AssemblyId { get; set; }
        public AssemblyType Type { get; set; }
        public string ParentCommandId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int MetaColumnNumber { get; set; }
        public int? HorizontalIndex { get; set; }
    }
}
