/*
 * Door leaf assembly for a mid rail with an optional center position.
 */
namespace FendeVio.Models.Assemblies;

public class MidRailAssembly : DoorLeafAssembly
{
	public MidRailAssembly()
	{
		this.AssemblyParts = new List<AssemblyPart>();
	}
    public double? MidRailCenterPosition { get; set; }
}
