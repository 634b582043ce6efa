/*
 * Adds a profile value and an optional reveal to the assembly base, and sorts AssemblyType values
 * into horizontal and vertical mullion groups. AssemblyFactory checks these groups only after the
 * door-leaf and door-frame groups.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models.Assemblies
{
	public abstract class AssemblyBaseWithProfile : AssemblyBase
	{
		public double Profile { get; set; }
        
		/// <summary>
		/// A null Reveal is left out of the stored document.
		/// </summary>
		[BsonIgnoreIfDefault]
        public double? Reveal { get; set; }
        
		public static bool IsATypeOfHorizontalMullion(AssemblyType assemblyType)
		{
			return assemblyType == AssemblyType.ExtentionMember || 
			       assemblyType == AssemblyType.Sill || 
			       assemblyType == AssemblyType.Head || 
			       assemblyType == AssemblyType.DoorHead || 
			       assemblyType == AssemblyType.DoorHorizontal;
		}
        
        public static bool IsATypeOfVerticalMullion(AssemblyType assemblyType)
        {
	        return assemblyType == AssemblyType.Vertical ||
	               assemblyType == AssemblyType.LeftJamb || 
	               assemblyType == AssemblyType.RightJamb || 
	               assemblyType == AssemblyType.DoorLeftJamb ||
	               assemblyType == AssemblyType.DoorRightJamb;
        }
	}
}
